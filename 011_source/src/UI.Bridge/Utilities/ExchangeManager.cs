/*
 * Drives the create, update, delete, get-latest and unload operations on data exchanges. It pairs
 * an exchange writer or reader with hosting-provider checks for folder permission and deletion,
 * session tracking, and resetting of progress steps. The constructor resolves services from a
 * registry and sets up either the writer or the reader depending on the handler mode, so only the
 * operations that match that mode can run. Most write and read operations take a cancellation
 * token from the writer or reader, then release it and reset that operation's progress steps in a
 * finally block. Creation validates first, creates an empty exchange, and then sends the data
 * through the shared update path, deleting the new exchange again if that step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Core.Operations;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.ProgressManager.Interfaces;
using Autodesk.DataExchange.UI.Core.Interfaces;

namespace Autodesk.DataExchange.UI.Utilities
{
    using Core = Autodesk.DataExchange.Core;
    using ProgressOperation = Autodesk.DataExchange.ProgressManager.Enums.Operation;
    using Resources = Autodesk.DataExchange.Resources.Properties.Resources;

    internal class ExchangeManager
    {
        private readonly ILogger logger;
        private readonly IHostingProvider hostingProvider;
        private readonly IExchangeReader exchangeReader;
        private readonly IExchangeWriter exchangeWriter;
        private readonly IInteropBridge interopBridge;
        private readonly ISessionManager sessionManager;
        private readonly IProgressStepsManager progressStepsManager;
        /// <summary>
        /// The constructor overwrites this value. In a writer mode the reader field stays null, and
        /// in a reader mode the writer field stays null.
        /// </summary>
        private readonly HandlerMode handlerMode = HandlerMode.Create;

        internal ExchangeManager(ExchangeManagerOptions options)
        {
            this.handlerMode = options.Mode;
            // The mode is stored before the registry is checked for null, so a missing registry
            // throws only after that assignment.
            var registry = options.Registry ?? throw new ArgumentNullException(nameof(options.Registry));
            this.logger = registry.GetRequiredService<ILogger>();
            this.hostingProvider = registry.GetRequiredService<IHostingProvider>();
            this.interopBridge = registry.GetRequiredService<IInteropBridge>();
            this.sessionManager = registry.GetRequiredService<ISessionManager>();
            this.progressStepsManager = registry.GetRequiredService<IProgressStepsManager>();

            // Create, Update and Delete get a writer, and Read, Unload and GetLatest get a reader.
            // Any other mode value gets neither.
            switch (this.handlerMode)
            {
                case HandlerMode.Create:
                case HandlerMode.Update:
                case HandlerMode.Delete:
                    this.exchangeWriter = registry.GetRequiredService<IExchangeWriter>();
                    break;
                case HandlerMode.Read:
                case HandlerMode.Unload:
                case HandlerMode.GetLatest:
                    this.exchangeReader = registry.GetRequiredService<IExchangeReader>();
                    break;
            }
        }

        /// <summary>
        /// Works on a new DataExchange holding only the four identifiers, so the reader sets
        /// IsUpdateAvailable on that copy and the caller's object is left unchanged.
        /// </summary>
        internal async Task<bool> IsExchangeUpdateAvailable(Core.Models.DataExchange dataExchange)
        {
            var dataExchanges = new List<Core.Models.DataExchange>()
            {
                new Core.Models.DataExchange
                {
                    ExchangeID = dataExchange.ExchangeID,
                    CollectionID = dataExchange.CollectionID,
                    HubId = dataExchange.HubId,
                    FileVersionId = dataExchange.FileVersionId,
                }
            };

            // The reader fills in the update flag on the list's elements in place, so the result
            // is read back from the single element that was passed in.
            await this.exchangeReader.GetLatestUpdatesForExchangesAsync(dataExchanges).ConfigureAwait(true);

            return dataExchanges.First().IsUpdateAvailable;
        }

        internal async Task<Core.Models.DataExchange> CreateAsync(ExchangeInput exchangeInput)
        {
            // When the writer is not a BaseExchangeModel, the default (non-cancellable) token is
            // used.
            var cancellationToken = (this.exchangeWriter as BaseExchangeModel)?.GetCancellationToken() ?? default;

            // Validation runs before the try block, so a failure is reported as
            // ValidationFailedException with one error per line and is not wrapped below.
            var validationErrors = await this.ValidateForExchangeCreation();

            if (!string.IsNullOrEmpty(validationErrors))
            {
                throw new ValidationFailedException(validationErrors, ValidationContext.Creation);
            }

            // Only the two caught exception kinds reach the final throw. Other exceptions,
            // including the ExchangeOperationException raised inside the create path, propagate
            // unchanged.
            Exception innerException = null;
            var errorMessage = Resources.ExchangeCreateFailed;

            try
            {
                return await this.CreateInternalAsync(exchangeInput, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ViewableGenerationException operationException)
            {
                innerException = operationException;
                errorMessage = Resources.ViewableGeneratingFailed;
            }
            catch (AggregateException operationException)
            {
                innerException = operationException;

                // The first ApiException's own message takes priority. A nested viewable failure
                // gives the viewable message, and anything else keeps the generic create-failed
                // message.
                var apiException = operationException.InnerExceptions?.FirstOrDefault(n => n is ApiException);

                if (apiException != null)
                {
                    errorMessage = apiException.Message;
                }
                else if (operationException.InnerExceptions?.Any(n => n is ViewableGenerationException)
                         == true)
                {
                    errorMessage = Resources.ViewableGeneratingFailed;
                }
            }
            finally
            {
                (this.exchangeWriter as BaseExchangeModel)?.ReleaseCancellationToken();
                this.progressStepsManager?.ResetProgressStepsForOperation(
                    ProgressOperation.CreateExchange);
            }

            // Reached only after the ViewableGenerationException or AggregateException handler has
            // set the message and inner exception.
            throw new ExchangeOperationException(errorMessage, innerException);
        }

        internal async Task UpdateAsync(ExchangeItem exchangeItem)
        {
            var cancellationToken = (this.exchangeWriter as BaseExchangeModel)?.GetCancellationToken() ?? default;

            // The permission check comes before the deletion check. Both run before the update, so
            // a read-only folder is reported even when the exchange has also been deleted.
            if (!await this.HasWriteAccessToFolderAsync(exchangeItem.ProjectURN, exchangeItem.FolderURN))
            {
                throw new PermissionDeniedException(Resources.FolderPermissionDenied);
            }

            if (await this.IsExchangeDeletedAsync(exchangeItem.FileURN, exchangeItem.FolderURN,
                exchangeItem.ProjectURN))
            {
                throw new ExchangeAlreadyDeletedException(Resources.ExchangeAlreadyDeletedRemoveFromList);
            }

            try
            {
                await this.UpdateInternalAsync(exchangeItem, cancellationToken);
            }
            finally
            {
                (this.exchangeWriter as BaseExchangeModel)?.ReleaseCancellationToken();
                this.progressStepsManager.ResetProgressStepsForOperation(ProgressOperation.UpdateExchange);
            }
        }

        internal async Task DeleteAsync(IEnumerable<ExchangeItem> exchangeItems)
        {
            // Deletion needs the writer, which only a writer mode provides. This guard limits the
            // method to Delete mode.
            if (this.handlerMode != HandlerMode.Delete)
            {
                throw new InvalidOperationException($"{nameof(this.DeleteAsync)} should be called only for deletion");
            }

            // Items are deleted one after another. The first failure throws and stops the loop,
            // and items deleted before it stay deleted.
            foreach (var exchangeItem in exchangeItems)
            {
                string sessionId = null;
                try
                {
                    // Each item gets its own Delete session so that a failure is recorded against
                    // that item alone.
                    sessionId = this.sessionManager.StartSession(
                        OperationType.Delete, new[] { exchangeItem.FromExchangeItem() });
                    await this.exchangeWriter.DeleteExchangeAsync(exchangeItem);

                    // Task.Run unwraps the task returned by the async lambda, so the await
                    // completes only when the backend deletion itself has finished.
                    await Task.Run(() =>
                        this.hostingProvider.DeleteExchangeAsync(exchangeItem.ProjectURN, exchangeItem.FileURN))
                        .ConfigureAwait(true);
                }
                catch (Exception exc)
                {
                    this.sessionManager.SetCurrentSessionAsFailed(exc);
                    throw new ExchangeOperationException($"Failed to delete exchange: {exchangeItem.Name}", exc);
                }
                finally
                {
                    // Runs even on failure. sessionId is still null if StartSession itself threw.
                    this.sessionManager.StopSession(sessionId);
                    // The skipped-elements report for each item's session is offered after that
                    // item, whether it succeeded or failed.
                    SkippedElementsNotifier.ShowNotification(
                        this.sessionManager.GetSkippedElementReportPath(), this.interopBridge);
                }
            }
        }

        internal async Task<ExchangeItem> GetLatestAsync(ExchangeItem exchangeItem)
        {
            var cancellationToken = (this.exchangeReader as BaseExchangeModel)?.GetCancellationToken() ?? default;

            if (await this.IsExchangeDeletedAsync(exchangeItem.FileURN, exchangeItem.FolderURN,
                exchangeItem.ProjectURN))
            {
                throw new ExchangeAlreadyDeletedException(Resources.ExchangeAlreadyDeletedRemoveFromList);
            }

            try
            {
                // If validation returns false, no data is fetched and the item is returned
                // unchanged.
                var validationResult =
                    await this.exchangeReader.ValidateGetLatestExchangeDetailsAsync();
                if (validationResult)
                {
                    await this.exchangeReader.OnGetLatestExchangeDataAction(exchangeItem, cancellationToken);
                    // After the latest data is applied, the item no longer offers an update until
                    // one is detected again.
                    exchangeItem.IsUpdateEnabled = false;
                }

                return exchangeItem;
            }
            finally
            {
                (this.exchangeReader as BaseExchangeModel)?.ReleaseCancellationToken();
                this.progressStepsManager.ResetProgressStepsForOperation(ProgressOperation.GetLatestExchangeData);
            }
        }

        internal async Task<IEnumerable<string>> UnloadAsync(IEnumerable<ExchangeItem> exchangeItems)
        {
            if (this.handlerMode != HandlerMode.Unload)
            {
                throw new InvalidOperationException($"{nameof(this.UnloadAsync)} should be called only for unloading");
            }

            // Only exchanges that were loaded by reading can be unloaded. Example: of three items,
            // if one has IsExchangeFromRead set, only that one is passed on. If none has it, the
            // reader is never called and an empty sequence comes back.
            var exchanges = exchangeItems.Where(n => n.IsExchangeFromRead).ToList();
            if (!exchanges.Any())
            {
                return Enumerable.Empty<string>();
            }

            return await this.exchangeReader.UnloadExchangesAsync(exchanges).ConfigureAwait(true);
        }

        private async Task<Core.Models.DataExchange> CreateInternalAsync(
            ExchangeInput exchangeInput, CancellationToken cancellationToken = default)
        {
            // Project details are fetched when either the type or the name is missing. The type is
            // always replaced from the result, but the name only fills an empty value. Example:
            // type set and name empty gives both from projectInfo, and a null projectInfo leaves
            // the type null and the name as an empty string.
            if (exchangeInput.ProjectType == null || string.IsNullOrEmpty(exchangeInput.ProjectName))
            {
                (string hubId, string projectId) = (exchangeInput.HubId, exchangeInput.ProjectID);
                var projectInfo = await Task.Run(() =>
                    this.hostingProvider.GetProjectInformationAsync(hubId, projectId));
                exchangeInput.ProjectType = projectInfo?.ProjectType;

                if (string.IsNullOrEmpty(exchangeInput.ProjectName))
                {
                    exchangeInput.ProjectName = projectInfo?.ProjectName ?? string.Empty;
                }
            }

            // A null result from the writer is treated as a failed creation.
            var dataExchange = await this.exchangeWriter.CreateExchangeAsync(exchangeInput, cancellationToken)
                .ConfigureAwait(true);

            if (dataExchange == null)
            {
                throw new ExchangeOperationException(Resources.ExchangeCreateFailed);
            }

            // The session's exchange info is replaced with a single entry for the new exchange, so
            // later failure reports attach to it.
            this.sessionManager.ClearCurrentSessionInfos();
            this.sessionManager.SetCurrentSessionExchangeInfos(new[] { new ExchangeInfo()
            {
                ExchangeName = dataExchange.ExchangeTitle,
                ExchangeId = dataExchange.ExchangeID,
                CollectionId = dataExchange.CollectionID,
                HubId = dataExchange.HubId,
                UpdatedBy = dataExchange.UpdatedBy,
                FolderId = dataExchange.FolderURN,
                HubRegion = dataExchange.HubRegion,
            } });

            // The item mirrors the new exchange, so the update path uploads the data into that
            // exchange.
            var exchangeItem = new ExchangeItem();
            exchangeItem.FromDataExchange(dataExchange);

            try
            {
                // Runs in Create mode, which UpdateInternalAsync accepts, and skips update-mode
                // validation errors there.
                await this.UpdateInternalAsync(exchangeItem, cancellationToken).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // A cancelled creation must not leave an empty exchange behind, so it is deleted
                // before the cancellation is rethrown.
                await this.RollbackExchangeCreation(exchangeItem);
                throw;
            }
            catch (AggregateException aggregateException)
            {
                // A ViewableGenerationException nested in an AggregateException is rethrown
                // without rollback, so the exchange is kept. One thrown directly falls to the
                // general catch below and is rolled back.
                var viewableGenerationException = aggregateException.InnerExceptions?
                    .FirstOrDefault(n => n is ViewableGenerationException);

                if (viewableGenerationException != null)
                {
                    throw viewableGenerationException;
                }

                await this.RollbackExchangeCreation(exchangeItem);
                throw;
            }
            catch (Exception exception)
            {
                // Rollback swallows its own errors, so the original exception is the one rethrown.
                await this.RollbackExchangeCreation(exchangeItem);

                throw;
            }

            return dataExchange;
        }

        private async Task UpdateInternalAsync(ExchangeItem exchangeItem,
            CancellationToken cancellationToken = default)
        {
            // Accepts only Create and Update. In Create mode it is reached through
            // CreateInternalAsync.
            if (this.handlerMode is not HandlerMode.Create and not HandlerMode.Update)
            {
                throw new InvalidOperationException($"{nameof(this.UpdateInternalAsync)} should " +
                                                    $"be called only for creation/update");
            }

            var isUpdating = this.handlerMode == HandlerMode.Update;
            // The exchange id is the only parameter, keyed by a resource string.
            var parameters = new Dictionary<string, object>
            {
                { Resources.ExchangeId, exchangeItem.ExchangeID },
            };

            // Validation runs in both modes, but its errors stop the operation only when updating.
            // During creation they are ignored.
            var validationErrors = await ValidateForExchangeUpdate(parameters);

            if (isUpdating && !string.IsNullOrEmpty(validationErrors))
            {
                throw new ValidationFailedException(validationErrors, ValidationContext.GetLatest);
            }

            try
            {
                await this.exchangeWriter.UpdateExchangeAsync(exchangeItem, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AggregateException exception)
            {
                // The session is marked failed before the exception is translated. The message is
                // chosen by mode: update-failed when updating, create-failed otherwise.
                this.sessionManager.SetCurrentSessionAsFailed(exception);

                // A nested viewable failure is raised unwrapped so that callers can tell it apart
                // from other failures.
                var viewableGenerationException = exception.InnerExceptions?.FirstOrDefault(n => n is ViewableGenerationException);
                if (viewableGenerationException != null)
                {
                    throw viewableGenerationException;
                }

                throw new ExchangeOperationException(
                    isUpdating ? Resources.ExchangeUpdateFailed
                        : Resources.ExchangeCreateFailed, exception);
            }
            catch (Exception exception)
            {
                this.sessionManager.SetCurrentSessionAsFailed(exception);
                throw new ExchangeOperationException(
                    isUpdating ? Resources.ExchangeUpdateFailed
                        : Resources.ExchangeCreateFailed, exception);
            }
        }

        private async Task<string> ValidateForExchangeCreation()
        {
            // Each error is written on its own line. Example: ["A","B"] gives "A" and "B" each
            // followed by a newline. Null or no results give an empty string, which callers read
            // as valid.
            var validationResults = await this.exchangeWriter.ValidateCanCreateExchangeAsync();

            if (validationResults != null && validationResults.Any())
            {
                var sbValidationErrors = new StringBuilder();
                validationResults.ToList().ForEach(error => sbValidationErrors.AppendLine(error));

                return sbValidationErrors.ToString();
            }

            return string.Empty;
        }

        private async Task<string> ValidateForExchangeUpdate(Dictionary<string, object> parameters)
        {
            // Same joining rule as creation validation, but the writer is given the exchange
            // parameters.
            var validationResults =
                await this.exchangeWriter.ValidateCanUpdateExchangeAsync(parameters);

            if (validationResults != null && validationResults.Any())
            {
                var sbValidationErrors = new StringBuilder();
                validationResults.ToList().ForEach(error => sbValidationErrors.AppendLine(error));

                return sbValidationErrors.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Treats the exchange as deleted if its folder is reported deleted, or if the file's
        /// metadata is missing or marked hidden.
        /// </summary>
        private async Task<bool> IsExchangeDeletedAsync(string fileUrn, string folderUrn, string projectUrn)
        {
            var folders = new List<string> { folderUrn };

            var deletedFolders = await Task.Run(() =>
                this.hostingProvider.CheckDeletedFoldersAsync(projectUrn, folders)).ConfigureAwait(true);

            // Only one folder was asked about, so only the first result is consulted.
            if (deletedFolders != null && deletedFolders.FirstOrDefault().Deleted)
            {
                return true;
            }

            var metadata = await Task.Run(() =>
                this.hostingProvider.GetExchangeMetadataDescriptorAsync(projectUrn, fileUrn)).ConfigureAwait(true);

            if (metadata.Metadata == null || metadata.Metadata.Data.Attributes.Hidden)
            {
                // Returning true when the item doesn't exist is the preferred option here
                // This is because we want to prevent the entity from being updated, since we don't
                // want to recreate an element that has been previously deleted on a updated state
                // i.e. When Hubs (xDM) is not enabled, the creation of a linked node could happen even if
                // The file was deleted on construction hub
                return true;
            }
            else
            {
                return false;
            }
        }

        private async Task<bool> HasWriteAccessToFolderAsync(string projectUrn, string folderUrn)
        {
            // The provider sets permission flags on the FolderInfo objects it receives, so
            // IsReadOnly is read from this same instance afterwards.
            var folderInfo = new FolderInfo
            {
                FolderId = folderUrn,
                ProjectId = projectUrn,
            };

            var folders = new List<FolderInfo>() { folderInfo };
            await Task.Run(() => this.hostingProvider.GetProjectFoldersPermissionsAsync(folders))
                .ConfigureAwait(true);

            return !folderInfo.IsReadOnly;
        }

        /// <summary>
        /// Undoes a partial creation. The writer-side delete is awaited, while the backend delete
        /// is started without awaiting. Any error is logged as a warning rather than thrown, so the
        /// caller's original exception is preserved.
        /// </summary>
        private async Task RollbackExchangeCreation(ExchangeItem exchangeItem)
        {
            try
            {
                await this.exchangeWriter.DeleteExchangeAsync(exchangeItem).ConfigureAwait(true);

                // Calling backend API and ignoring the result since it's a fire and forget call
                this.hostingProvider.DeleteExchangeAsync(exchangeItem.ProjectURN, exchangeItem.FileURN)
                    .SafeFireAndForget(this.logger, nameof(this.hostingProvider.DeleteExchangeAsync));
            }
            catch (Exception exc)
            {
                // A failed rollback only logs, leaving the exchange in place.
                this.logger.Warning($"Failed to delete exchange: {exc}");
            }
        }
    }
}
