using Autodesk.DataExchange.Core;

namespace BaseRevitConnector.TestHarness
{
    /// <summary>
    /// This class inherited SuppressUIArgs which will capture the information when the SaveDocument is called.
    /// </summary>
    internal class SaveRevitDocumentDialogUIArgs : SuppressUIArgs
    {
        /// <summary>
        /// True if SaveAs.
        /// </summary>
        public bool SaveAs { get; set; }
    }
}
