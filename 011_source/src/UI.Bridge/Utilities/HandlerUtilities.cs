using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;

namespace Autodesk.DataExchange.UI.Utilities
{
    using Resources = Autodesk.DataExchange.Resources.Properties.Resources;

    /// <summary>
    /// The operation an <see cref="ExchangeManager"/> is made for.
    /// </summary>
    internal enum HandlerMode
    {
        Create,
        Update,
        Delete,
        Read,
        Unload,
        GetLatest
    }

    internal class ExchangeManagerOptions
    {
        internal IApplicationRegistry Registry { get; set; }

        internal HandlerMode Mode { get; set; }
    }

    /// <summary>
    /// Tells the UI that the operation skipped elements, with a link to the report of them.
    /// </summary>
    internal static class SkippedElementsNotifier
    {
        internal static void ShowNotification(string reportPath, IInteropBridge interopBridge)
        {
            if (!string.IsNullOrEmpty(reportPath) && File.Exists(reportPath))
            {
                interopBridge?.SendNotification(Resources.ElementsSkipped, Severity.Warning, 10000, reportPath, Resources.ViewReport);
            }
        }
    }

    /// <summary>
    /// An exchange as the session manager records it.
    /// </summary>
    internal static class ExchangeInfoExtensions
    {
        internal static ExchangeInfo FromExchangeItem(this ExchangeItem item) => new ExchangeInfo
        {
            ExchangeId = item.ExchangeID,
            ExchangeName = item.Name,
            CollectionId = item.ContainerID,
            HubId = item.HubId,
            HubRegion = item.HubRegion,
            FolderId = item.FolderURN,
            UpdatedBy = item.LastModifiedBy
        };

        internal static ExchangeInfo FromDataExchange(this Autodesk.DataExchange.Core.Models.DataExchange dataExchange) => new ExchangeInfo
        {
            ExchangeId = dataExchange.ExchangeID,
            ExchangeName = dataExchange.ExchangeTitle,
            CollectionId = dataExchange.CollectionID,
            HubId = dataExchange.HubId,
            HubRegion = dataExchange.HubRegion,
            FolderId = dataExchange.FolderURN,
            UpdatedBy = dataExchange.UpdatedBy
        };

        internal static ExchangeInfo FromExchangeIdentifier(DataExchangeIdentifier identifier) => new ExchangeInfo
        {
            ExchangeId = identifier.ExchangeId,
            CollectionId = identifier.CollectionId,
            HubId = identifier.HubId
        };
    }

    /// <summary>
    /// Tells whether the host's main thread takes work now: it must run a no-op within the timeout.
    /// </summary>
    internal static class MainThreadChecker
    {
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

        internal static async Task<bool> CheckAvailability(IMainThreadInvoker invoker)
        {
            var check = invoker.InvokeAsync(() => Task.FromResult(true));
            return await Task.WhenAny(check, Task.Delay(Timeout)) == check && await check;
        }
    }

    internal static class ExceptionExtensions
    {
        /// <summary>
        /// The exception and its inner exceptions, each with its type, message and stack trace.
        /// </summary>
        internal static string Consolidate(this Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine($"{current.GetType().FullName}: {current.Message}");
                text.AppendLine(current.StackTrace);
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// Opens a file, folder or web page the way the desktop opens it.
    /// </summary>
    internal static class Shell
    {
        internal static bool Open(string target, ILogger logger)
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger?.Warning($"Could not open {target}: {ex.Message}", nameof(Shell));
                return false;
            }
        }
    }
}
