using Autodesk.DataExchange.Core;

namespace Autodesk.DataExchange.UI.Helper
{
    /// <summary>
    /// The web address of an exchange: its file in the folder of its project on Autodesk Construction Cloud.
    /// </summary>
    internal static class ExchangeUrl
    {
        internal static string GetExchangeUrl(ExchangeItem exchangeItem)
        {
            var projectId = exchangeItem.ProjectURN?.StartsWith("b.") == true ? exchangeItem.ProjectURN.Substring(2) : exchangeItem.ProjectURN;

            return $"https://acc.autodesk.com/docs/files/projects/{projectId}" +
                   $"?folderUrn={Uri.EscapeDataString(exchangeItem.FolderURN ?? string.Empty)}" +
                   $"&entityId={Uri.EscapeDataString(exchangeItem.FileURN ?? string.Empty)}";
        }
    }
}
