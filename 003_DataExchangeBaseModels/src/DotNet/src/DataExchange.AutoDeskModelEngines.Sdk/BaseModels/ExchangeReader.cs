using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Autodesk.DataExchange.BaseModels.Helper;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Interface;
using Autodesk.DataExchange.Models;
using ExchangeDetails = Autodesk.DataExchange.Models.ExchangeDetails;

namespace Autodesk.DataExchange.BaseModels
{
	using DataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

	/// <summary>
	/// This class is for when the type of Data Exchange requires data that
	/// is accessible only to downstream web-based services.
	/// Implements the <see cref="IExchangeReader" />
	/// </summary>
	/// <seealso cref="IExchangeReader" />
	[SuppressMessage("ReSharper", "PropertyCanBeMadeInitOnly.Local")]
	internal class ExchangeReader : IExchangeReader
	{
		protected SDKOptions _sDKOptions;
		protected internal IClient Client { get; }

		internal void SetSDKOptions(SDKOptions sdkOptions)
		{
			_sDKOptions = sdkOptions;
		}

		internal ExchangeReader(IClient client)
		{
			Client = client;
			// Options are taken only from a concrete Client. Otherwise they stay null until
			// SetSDKOptions, which is why every use goes through null-conditionals.
			_sDKOptions = (Client as Client)?.SDKOptions;
		}


		#region IExchangeReader

		public async Task<DataExchange?> GetExchangeAsync(DataExchangeIdentifier exchangeIdentifier)
		{
			ExchangeDetails? exchangeDetails;
			var response = await Client.GetExchangeDetailsAsync(exchangeIdentifier);
			if (response.IsFailed)
			{
				// Only the first error is reported. Its message falls back to the exception's
				// message.
				IError error = response.Errors.First();
				if (error.Exception != null)
				{
					throw new DataSyncException(error.Message ?? error.Exception.Message, error.Exception);
				}

				throw new DataSyncException(error.Message);
			}

			exchangeDetails = response.Value;
			// A successful call with no details yields null instead of an exception.
			if (exchangeDetails is null)
			{
				return null;
			}

			DataExchange dataExchange = new ();
			dataExchange.FromExchangeDetails(exchangeDetails, true);
			return dataExchange;
		}

		/// <inheritdoc />
		public Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public Task<bool> ValidateGetLatestExchangeAsync()
		{
			return Task.FromResult(true);
		}

		/// <inheritdoc />
		public Task<bool> ValidateGetLatestExchangeDetailsAsync()
		{
			return Task.FromResult(true);
		}

		/// <summary>
		/// Get the metadata descriptor associated with dataexchange object.
		/// </summary>
		/// <param name="dataExchange"></param>
		/// <param name="response"></param>
		/// <param name="syncObject"></param>
		/// <returns></returns>
		private async Task GetExchangeMetadataDescriptorAsync(
			DataExchange dataExchange,
			List<DataExchange> response,
			object syncObject)
		{
			var exchangeMetadataDescriptor = await _sDKOptions
				?.HostingProvider.GetExchangeMetadataDescriptorAsync(dataExchange.ProjectURN, dataExchange.FileURN);

			//If metadata is not found then exchange data is not supported,
			if (exchangeMetadataDescriptor?.Metadata == null || !exchangeMetadataDescriptor.IsSuccess)
			{
				// The response list is shared by concurrent tasks of one region. Every mutation
				// and Add must hold the same syncObject, because List<T> is not thread-safe.
				lock (syncObject)
				{
					dataExchange.IsValid = false;
					dataExchange.ValidationStatus = new ValidationStatus
					{
						StatusCode = exchangeMetadataDescriptor?.StatusCode ?? 500,
						ResponseMessage = exchangeMetadataDescriptor?.ResponseMessage ?? $"Failed to validate exchange. For more insights, check logs!"
					};
					response.Add(dataExchange);
				}

				return;
			}

			ExchangeDetails? exchangeDetails = null;

			int currentVersion = dataExchange.GetExchangeVersion();
			// Starts equal to currentVersion, so any path that doesn't read the file's versions
			// reports no update.
			int latestVersion = currentVersion;

			//Exchange file is deleted
			if (IsExchangeFileDeleted(exchangeMetadataDescriptor))
			{
				HandleDeletedExchangeFile(dataExchange, response, syncObject);
				return;
			}

			if (IsExchangeFileActive(exchangeMetadataDescriptor))
			{
				// Takes the highest VersionNumber among the included versions, ignoring nulls. If
				// Included is null or has no numbers, it stays at currentVersion, so
				// IsUpdateAvailable ends up false.
				latestVersion = exchangeMetadataDescriptor.Metadata.Included?.Max(n => n?.Attributes?.VersionNumber) ?? currentVersion;
				exchangeDetails = await GetExchangeDetailsForActiveFile(dataExchange, response, syncObject);
				if (exchangeDetails is null)
				{
					return;
				}
			}

			// When Data is null, neither branch above runs, exchangeDetails stays null, and the
			// exchange is left out of the results.
			lock (syncObject)
			{
				if (exchangeDetails != null)
				{
					dataExchange.FromExchangeDetails(exchangeDetails, false);
					dataExchange.ExchangeDescription = "";
					dataExchange.IsValid = true;
					dataExchange.FolderPath = exchangeMetadataDescriptor.Metadata.Data.Attributes.PathInProject;
					dataExchange.CreatedBy = exchangeMetadataDescriptor.Metadata.Data.Attributes.CreateUserName;
					dataExchange.UpdatedBy = exchangeMetadataDescriptor.Metadata.Data.Attributes.LastModifiedUserName;
					dataExchange.IsUpdateAvailable = latestVersion > currentVersion;
					var exchangeThumbnailImage = exchangeMetadataDescriptor.Metadata.ThumbnailsImage;
					dataExchange.ExchangeThumbnail = Utilities.SaveExchangeThumbnail(_sDKOptions?.ConnectorRootPath, exchangeDetails.ExchangeID, exchangeThumbnailImage, _sDKOptions?.Logger);
					// Updated is overwritten with LastModifiedTime only when no newer version
					// exists.
					if (!dataExchange.IsUpdateAvailable)
					{
						dataExchange.Updated = exchangeDetails.LastModifiedTime;
					}

					dataExchange.ValidationStatus = new ValidationStatus
					{
						StatusCode = 200,
						ResponseMessage = $"Exchange Validation Successful."
					};
					response.Add(dataExchange);
				}
			}
		}

		/// <summary>
		/// A hidden file is treated as deleted.
		/// </summary>
		private bool IsExchangeFileDeleted(ExchangeMetadataDescriptor? exchangeMetadataDescriptor)
		{
			return exchangeMetadataDescriptor?.Metadata?.Data != null && exchangeMetadataDescriptor.Metadata.Data.Attributes.Hidden;
		}

		private bool IsExchangeFileActive(ExchangeMetadataDescriptor? exchangeMetadataDescriptor)
		{
			return exchangeMetadataDescriptor?.Metadata?.Data != null && !exchangeMetadataDescriptor.Metadata.Data.Attributes.Hidden;
		}

		private void HandleDeletedExchangeFile(DataExchange dataExchange, List<DataExchange> response, object syncObject)
		{
			lock (syncObject)
			{
				dataExchange.IsValid = false;
				dataExchange.ValidationStatus = new ValidationStatus
				{
					StatusCode = 404,
					ResponseMessage = $"Exchange file has been deleted and is no longer available."
				};
				response.Add(dataExchange);
			}
		}

		private async Task<ExchangeDetails?> GetExchangeDetailsForActiveFile(DataExchange dataExchange, List<DataExchange> response, object syncObject)
		{
			var dataExchangeIdentifier = new DataExchangeIdentifier
			{
				CollectionId = dataExchange.CollectionID,
				ExchangeId = dataExchange.ExchangeID,
				HubId = dataExchange.HubId,
			};

			var exchangeResponse = await Client.GetExchangeDetailsAsync(dataExchangeIdentifier);
			if (exchangeResponse.IsFailed)
			{
				// Only the first error's message is kept, with a generic text when it has none.
				var error = exchangeResponse.Errors.First();
				lock (syncObject)
				{
					dataExchange.IsValid = false;
					dataExchange.ValidationStatus = new ValidationStatus
					{
						StatusCode = 500,
						ResponseMessage = error.Message ?? $"Failed to validate exchange. For more insights, check logs!"
					};
					response.Add(dataExchange);
				}
				return null;
			}
			return exchangeResponse.Value;
		}

		public async Task<List<DataExchange>>
			GetLatestUpdatesForExchangesAsync(List<DataExchange> dataExchanges)
		{
			// Tasks add concurrently, so the returned order is not the input order.
			var updatedExchanges = new ConcurrentBag<DataExchange>();

			// Using ConcurrentBag for thread-safe addition of updated exchanges
			var exchangeTasks = dataExchanges.Select(async exchange =>
			{
				try
				{
					// Get the latest version URN for the exchange. exchange.FileVersionId represents exchange current/saved version.
					var exchangeIdentifier = new DataExchangeIdentifier
					{
						CollectionId = exchange.CollectionID,
						ExchangeId = exchange.ExchangeID,
						HubId = exchange.HubId,
					};

					var response = await Client.GetLatestExchangeVersionAsync(exchangeIdentifier);

					// A null response leaves IsUpdateAvailable unchanged and the exchange out of
					// the result.
					if (response != null)
					{
						// Version is the text after the last '='. A saved version that can't be
						// parsed counts as 1. The latest falls back to the current version, so an
						// unparseable latest URN never marks an update.
						int currentVersion = ExtractVersionFromUrn(exchange.FileVersionId, 1);
						int latestExchangeVersion = ExtractVersionFromUrn(response.Value, currentVersion);

						// If the latest version is newer, consider the exchange updated
						exchange.IsUpdateAvailable = latestExchangeVersion > currentVersion;

						// Add the exchange to the bag only if it's updated
						if (exchange.IsUpdateAvailable)
						{
							updatedExchanges.Add(exchange);
						}
					}
				}
				catch (Exception ex)
				{
					_sDKOptions?.Logger?.Warning($"Failed to check exchange update status: {ex}", nameof(GetLatestUpdatesForExchangesAsync));
				}
			});

			// Wait for all tasks to complete
			await Task.WhenAll(exchangeTasks);

			// Convert ConcurrentBag to List for return
			return updatedExchanges.ToList();
		}

		/// <summary>
		/// Extracts the version from the specified urn.
		/// </summary>
		/// <param name="urn"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		private static int ExtractVersionFromUrn(string urn, int defaultValue)
		{
			int result;
			// A null URN gives null, and a URN without '=' is parsed whole. Either way, text that
			// isn't an integer returns defaultValue.
			var version = urn?.Split('=')
				.LastOrDefault();

			return int.TryParse(version, out result) ? result : defaultValue;
		}

		public Task OnGetLatestExchangeDataAction(ExchangeItem exchangeItem, CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// GetValidExchangesAsync make API call, Hub, containing Exchange and Project based on the dataExchanges sent.
		/// Check Status for deleted Hub, Project, or Exchange and update the dataExchanges object with the same.
		/// </summary>
		/// <returns></returns>
		public async Task<List<DataExchange>>
			GetValidExchangesAsync(ExchangeSearchFilter exchangeSearchFilter, List<DataExchange> dataExchanges)
		{
			var allExchanges = new List<DataExchange>();
			//Fetch Region wise hub and project folders to check if the folder is deleted
			//Check only for the folders that have exchanges
			var regionWiseGroupedExchanges = dataExchanges.GroupBy(n => n.HubRegion).Select(n => n.ToList()).ToList();
			try
			{
				foreach (var regionWiseGroupedExchange in regionWiseGroupedExchanges)
				{
					List<DataExchange> exchanges = new List<DataExchange>();
					var exFolders = new List<string>();
					regionWiseGroupedExchange.ForEach(dataExchange => { exFolders.Add(dataExchange.FolderURN); });
					exFolders.RemoveAll(f => f == null);

					var delectionFolderTask = new List<Task<List<DeletedFolders>>>();
					// Makes one deleted-folder check per project, with the folder URNs of that
					// project's exchanges.
					foreach (var projectExchanges in regionWiseGroupedExchange.GroupBy(n => n.ProjectURN).Select(n => n.ToList()).ToList())
					{
						var task = _sDKOptions?.HostingProvider.CheckDeletedFoldersAsync(projectExchanges.First().ProjectURN, projectExchanges.Select(nn => nn.FolderURN).ToList());
						delectionFolderTask.Add(task);
					}
					await Task.WhenAll(delectionFolderTask);

					// Reading Result is non-blocking here, because every task has completed.
					var deletedFolders = delectionFolderTask.Select(n => n.Result).ToList();
					var response = new List<Task>();
					var syncObject = new object();
					foreach (var dataExchange in regionWiseGroupedExchange)
					{
						DeletedFolders? delectionStatus = null;
						/*
							Folders from HubFolderContainer.Data are of different regions.
							So To determine if the data exchange folder is deleted we are comparing first the region in which the data exchange presents
							Then we are checking if the folder is deleted
						 */
						foreach (var deletedFolder in deletedFolders)
						{
							// The first project result containing the folder decides its status.
							delectionStatus = deletedFolder.FirstOrDefault(f => f.FolderURN == dataExchange.FolderURN);
							if (delectionStatus != null)
							{
								break;
							}
						}

						//A state in which data exchange is not present because the folder is deleted.
						if (delectionStatus != null && delectionStatus.Deleted)
						{
							lock (syncObject)
							{
								dataExchange.IsValid = false;
								dataExchange.ValidationStatus = new ValidationStatus
								{
									StatusCode = 404,
									ResponseMessage = $"Folder in which this exchange was present has been deleted."
								};
								exchanges.Add(dataExchange);
								continue;
							}
						}

						//Check further if exchange exists and has been updated.
						response.Add(GetExchangeMetadataDescriptorAsync(dataExchange, exchanges, syncObject));
					}

					// Results from this region are only appended after all its lookups finish.
					await Task.WhenAll(response);

					allExchanges.AddRange(exchanges);
				}
			}
			catch (Exception e)
			{
				// Logs and rethrows with the original stack. Results already gathered for earlier
				// regions are discarded.
				_sDKOptions?.Logger?.Error(e);
				throw;
			}

			return allExchanges;
		}

		#endregion

		#region Events

		public event Func<GetLatestExchangeDetailsEventArgs, Task>? GetLatestExchangeDetails;
		public event EventHandler<AfterGetLatestExchangeDetailsEventArgs>? AfterGetLatestExchangeDetails;
		public event EventHandler? BeforeGetLatestExchangeDetails;

		#endregion
	}
}
