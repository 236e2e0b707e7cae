/*
 * Answers a connector-update check by finding the newest known version of this connector and
 * deciding whether the running version is older. It first fetches a JSON list from the configured
 * versions endpoint and takes the entry whose name matches this connector. If no entry matches, it
 * asks the host data provider instead, and if that gives nothing it uses the running version
 * itself. A record found from either source is validated before use. The version comparison strips
 * pre-release suffixes and compares the numeric parts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    /// <summary>
    /// Handles CheckConnectorUpdatesRequest messages to check for connector version updates.
    /// </summary>
    internal class CheckConnectorUpdatesHandler : BaseMessageHandler
    {
        /// <summary>
        /// Name and version of the running connector, both required non-null; the name selects the
        /// entry in the fetched list and the version is the one compared against the latest.
        /// </summary>
        private readonly string connectorName;
        private readonly string connectorVersion;
        private readonly ILogger logger;
        private readonly IHttpClientWrapper httpClientWrapper;
        private readonly IHostDataProvider hostDataProvider;

        internal CheckConnectorUpdatesHandler(IApplicationRegistry registry, string connectorName, string connectorVersion)
            : base(MessageTypes.CheckConnectorUpdatesRequest, registry)
        {
            this.connectorName = connectorName ?? throw new ArgumentNullException(nameof(connectorName));
            this.connectorVersion = connectorVersion ?? throw new ArgumentNullException(nameof(connectorVersion));
            logger = registry.GetRequiredService<ILogger>();
            httpClientWrapper = registry.GetRequiredService<IHttpClientWrapper>();
            hostDataProvider = registry.GetRequiredService<IHostDataProvider>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            ConnectorVersionInfo latestVersion = await GetLatestConnectorVersionInfo();

            // With no record from either source, the response reports the running version as the
            // latest, so the comparison below yields false and no update is flagged.
            if (latestVersion == null)
            {
                latestVersion = new ConnectorVersionInfo
                {
                    Name = connectorName,
                    Version = connectorVersion,
                    DownloadUrl = string.Empty,
                    CustomNotificationMessage = string.Empty
                };
            }
            else
            {
                // Only records from the endpoint or host provider are validated; this throws when
                // the name, version or download URL is missing.
                ValidateConnectorVersionInfo(latestVersion);
            }

            var isVersionOutdated = CheckIfVersionIsOutdated(connectorVersion, latestVersion.Version);
            var response = new CheckConnectorUpdatesResponse(bundle.Message, connectorVersion, latestVersion, isVersionOutdated);

            return new MessageBundle(response);
        }

        /// <summary>
        /// Compares two version strings and determines if the 'current' version is older than the 'latest' version.
        /// </summary>
        internal static bool CheckIfVersionIsOutdated(string current, string latest)
        {
            // Removes anything after '-' symbol if it exists 
            string currentVersion = current?.Split('-').FirstOrDefault() ?? string.Empty;
            string latestVersion = latest?.Split('-').FirstOrDefault() ?? string.Empty;
          
            // Example: current '2.5.1-beta' becomes '2.5.1' and latest '2.10.0' stays as is;
            // Version compares each component numerically, so 5 against 10 gives 5 < 10 and the
            // method returns true. A string the Version constructor cannot parse, such as the
            // empty string produced from a null input, makes it throw.
            Version currentVersionParsed = new Version(currentVersion);
            Version latestVersionParsed = new Version(latestVersion);

            return currentVersionParsed.CompareTo(latestVersionParsed) < 0;
        }

        private async Task<ConnectorVersionInfo> GetLatestConnectorVersionInfo()
        {
            // First try to get from registered versions endpoint
            List<ConnectorVersionInfo> registeredVersions = await FetchRegisteredVersions();

            // A failed fetch gives an empty list, which also falls through to the host provider.
            if (!registeredVersions.Exists(IsMatchingVersionInfo))
            {
                // Fall back to the host data provider
                return await hostDataProvider.GetLatestConnectorVersionAsync();
            }

            // The first entry whose name matches, ignoring case, is returned; later duplicates are
            // ignored.
            return registeredVersions.Find(IsMatchingVersionInfo);
        }

        private async Task<List<ConnectorVersionInfo>> FetchRegisteredVersions()
        {
            try
            {
                var apiUrl = Constants.ConnectorVersionsUrl;
                var responseJson = await httpClientWrapper.GetAsStringAsync(apiUrl);

                // A JSON body of null deserializes to null, so an empty list is substituted and
                // callers need no null check.
                return JsonConvert.DeserializeObject<List<ConnectorVersionInfo>>(responseJson)
                       ?? new List<ConnectorVersionInfo>();
            }
            catch (Exception ex)
            {
                // Network and parse errors are logged as a warning and swallowed, so a failed
                // fetch does not fail the update check.
                logger.Warning($"Failed to fetch registered versions: {ex}", "FetchRegisteredVersions");
                return new List<ConnectorVersionInfo>();
            }
        }

        private bool IsMatchingVersionInfo(ConnectorVersionInfo versionInfo)
        {
            // A null entry or null name is treated as an empty string rather than throwing.
            return (versionInfo?.Name ?? string.Empty).Equals(connectorName, StringComparison.OrdinalIgnoreCase);
        }

        private static void ValidateConnectorVersionInfo(ConnectorVersionInfo versionInfo)
        {
            if (string.IsNullOrWhiteSpace(versionInfo.Name))
            {
                throw new InvalidOperationException("ConnectorVersionInfo.Name cannot be null or empty.");
            }

            if (string.IsNullOrWhiteSpace(versionInfo.Version))
            {
                throw new InvalidOperationException("ConnectorVersionInfo.Version cannot be null or empty.");
            }

            if (string.IsNullOrWhiteSpace(versionInfo.DownloadUrl))
            {
                throw new InvalidOperationException("ConnectorVersionInfo.DownloadUrl cannot be null or empty.");
            }

            // Normalize nullable string property
            versionInfo.CustomNotificationMessage ??= string.Empty;
        }
    }
}
