/*
 * Creates a data exchange through the client and turns the service response into a DataExchange
 * model, raising BeforeCreateExchange before the request and AfterCreateExchange after it
 * succeeds. Platform attributes from the concrete Client are merged into the caller's input first.
 * GetExchangeRequest then maps that input to an ACC create request carrying the hosting provider
 * and any contract. The response is checked for failure and cancellation, and a missing project
 * name is looked up through the hosting provider. SDK options are taken from the client at
 * construction and can be replaced through SetSDKOptions.
 */
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Interface;
using Autodesk.DataExchange.Models;
using Autodesk.DataExchange.Resources.Properties;

namespace Autodesk.DataExchange.BaseModels
{
    internal class ExchangeWriter : IExchangeWriter
    {
        /// <summary>
        /// Supplies the logger, hosting provider and contract; it is null when the client is not
        /// the concrete Client and SetSDKOptions was not called, hence the null-conditional uses.
        /// </summary>
        protected SDKOptions _sDKOptions;
        protected internal IClient Client { get; }

        /// <summary>
        /// Replaces the options read from the client; later create calls and requests use the new
        /// logger, hosting provider and contract.
        /// </summary>
        internal void SetSDKOptions(SDKOptions sdkOptions)
        {
            _sDKOptions = sdkOptions;
        }

        internal ExchangeWriter(IClient client)
        {
            Client = client;
            // Only the concrete Client type exposes SDKOptions, so any other IClient leaves the
            // options null here.
            _sDKOptions = (Client as Client)?.SDKOptions;
        }

        public event EventHandler<BeforeCreateExchangeEventArgs> BeforeCreateExchange;
        public event EventHandler<AfterCreateExchangeEventArgs> AfterCreateExchange;
        public event EventHandler ViewableGenerationCompleted;
        public event EventHandler ViewableGenerationStarted;

        public async Task<Core.Models.DataExchange> CreateExchangeAsync(ExchangeInput exchange, CancellationToken cancellationToken = default)
        {
            string projectName = exchange.ProjectName;
            _sDKOptions?.Logger.Debug("Starting Exchange Creation.", nameof(CreateExchangeAsync));

            // Add plugin attributes
            var attributesFunc = (Client as Client)?.PlatformAttributes;
            if (attributesFunc != null)
            {
                // Platform attributes are written into the caller's own ExchangeInput, so
                // BeforeCreateExchange handlers see them and GetExchangeRequest carries them into
                // the request.
                foreach (var nameValuePair in attributesFunc())
                {
                    exchange.Attributes.Add(nameValuePair.Key, nameValuePair.Value);
                }
            }

            BeforeCreateExchangeEventArgs beforeCreateExchangeEventArgs = new BeforeCreateExchangeEventArgs()
            { ExchangeInput = exchange };
            // Handlers get the same ExchangeInput object that GetExchangeRequest reads next, so
            // any change they make to it reaches the request.
            BeforeCreateExchange?.Invoke(this, beforeCreateExchangeEventArgs);

            try
            {
                var exchangeRequest = GetExchangeRequest(exchange);
                var response = await (Client?.CreateExchangeAsync(exchangeRequest, cancellationToken)!);

                if (response.IsFailed)
                {
                    // The first error's own exception is rethrown when it has one, otherwise its
                    // message is wrapped; a failure with no errors gets the generic resource
                    // message.
                    if (response.Errors.Any())
                    {
                        var error = response.Errors.FirstOrDefault();
                        throw error.Exception ?? new DataSyncException(error.Message);
                    }
                    throw new DataSyncException(Resources.Properties.Resources.DataExchangeCreationFailedUnknownError);
                }

                // Runs only after the failure branch, so a failed response is reported through its
                // errors before any cancellation check.
                response.ValidateResponseForOperationCanceled();

                var exchangeDetails = response?.Value;

                // A project name on the input wins; the hosting provider is asked only when that
                // name is null or empty and a provider is configured, otherwise the name ends up
                // empty.
                if (string.IsNullOrEmpty(projectName))
                {
                    // Get project name from SDK consumer...
                    if (_sDKOptions?.HostingProvider != null)
                    {
                        var projectInfo = await _sDKOptions.HostingProvider.GetProjectInformationAsync(exchange?.HubId, exchange?.ProjectID);
                        projectName = projectInfo?.ProjectName ?? string.Empty;
                    }
                }

                _sDKOptions?.Logger.Debug("Exchange Creation Success.", nameof(CreateExchangeAsync));
                // Most fields come from the service response, but HubId and HubRegion come from
                // the input. The model is marked valid, and attributes are copied into a new
                // dictionary, or an empty one when the response has none.
                var dataExchange = new Core.Models.DataExchange()
                {
                    ExchangeID = exchangeDetails.ExchangeID,
                    CollectionID = exchangeDetails.CollectionID,
                    ExchangeTitle = exchangeDetails.DisplayName,
                    ExchangeDescription = exchangeDetails.Description,
                    Updated = exchangeDetails.LastModifiedTime,
                    FileURN = exchangeDetails.FileUrn,
                    FileVersionId = exchangeDetails.FileVersionUrn,
                    FolderURN = exchangeDetails.FolderUrn,
                    ProjectURN = exchangeDetails.ProjectUrn,
                    CreateTime = exchangeDetails.CreatedTime,
                    IsValid = true,
                    ProjectName = projectName ?? string.Empty,
                    Attributes = exchangeDetails.Attributes?.ToDictionary(n => n.Key, n => n.Value)
                                 ?? new Dictionary<string, string>(),
                    FolderPath = exchangeDetails?.FolderPath,
                    SchemaNamespace = exchangeDetails?.SchemaNamespace,
                    CreatedBy = exchangeDetails?.CreatedBy,
                    UpdatedBy = exchangeDetails?.LastModifiedBy,
                    HubId = exchange.HubId,
                    HubRegion = exchange.HubRegion,
                    ProjectType = exchangeDetails.ProjectType
                };
                AfterCreateExchangeEventArgs afterCreateExchangeEventArgs = new AfterCreateExchangeEventArgs()
                { DataExchange = dataExchange };
                // Fires only when every earlier step succeeded; any exception above skips it, even
                // though BeforeCreateExchange has already fired.
                AfterCreateExchange?.Invoke(this, afterCreateExchangeEventArgs);
                return dataExchange;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged and rethrown unchanged; other exceptions propagate
                // without a log entry.
                _sDKOptions?.Logger?.Debug("Exchange creation was cancelled.", nameof(CreateExchangeAsync));
                throw;
            }
        }

        /// <summary>
        /// Maps the input onto an ACC request: the title becomes FileName, FolderID becomes
        /// ACCFolderURN and HubRegion becomes Region. Attributes are copied, so the request does
        /// not share the input's collection. Contract and ProjectType are set only when present,
        /// leaving the request's defaults otherwise.
        /// </summary>
        internal ExchangeCreateRequestACC GetExchangeRequest(ExchangeInput exchange)
        {
            var request = new ExchangeCreateRequestACC()
            {
                Host = _sDKOptions?.HostingProvider,
                Description = exchange.ExchangeDescription,
                Attributes = exchange.Attributes.ToDictionary(n => n.Key, n => n.Value),
                FolderPath = exchange.FolderPath,
                Region = exchange.HubRegion,
                HubId = exchange.HubId,
                FileName = exchange.ExchangeTitle,
                ACCFolderURN = exchange.FolderID,
                ProjectId = exchange.ProjectID
            };
            if (_sDKOptions?.ContractProvider != null)
            {
                request.Contract = _sDKOptions.ContractProvider;
            }
            if (exchange.ProjectType.HasValue)
            {
                request.ProjectType = exchange.ProjectType.Value;
            }
            return request;
        }

        public virtual Task<bool> DeleteExchangeAsync(Core.ExchangeItem exchangeItem)
        {
            return Task.FromResult(true);
        }

        public virtual Task UpdateExchangeAsync(Core.ExchangeItem exchangeItem, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public virtual Task<IEnumerable<string>> ValidateCanCreateExchangeAsync()
        {
            return Task.FromResult(Enumerable.Empty<string>());
        }
        
        public virtual Task<IEnumerable<string>> ValidateCanUpdateExchangeAsync(Dictionary<string, object> parameters)
        {
            return Task.FromResult(Enumerable.Empty<string>());
        }
    }
}
