using Autodesk.DataExchange.Core;

namespace BaseRevitConnector.TestHarness
{
    /// <summary>
    /// Configures how the core SDK should handle associated Revit elements
    /// when an exchange is deleted. When set to <see langword="true"/> (default),
    /// associated elements are kept; when <see langword="false"/>, they are removed.
    /// </summary>
    internal class ExchangeDeletedDialogUIArgs : SuppressUIArgs
    {
        /// <summary>
        /// Gets or sets whether to keep Revit elements associated with
        /// a deleted exchange. When <see langword="true"/> (default),
        /// elements are preserved; when <see langword="false"/>, they are removed.
        /// </summary>
        public bool KeepAssociatedElements { get; set; } = true;
    }
}
