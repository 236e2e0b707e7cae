// Stand-in for the user-facing strings of Autodesk's Data Exchange SDK (Autodesk.DataExchange.Resources.Properties),
// the ones 003, 011 and 004 show. "{0}"/"{1}" are filled with string.Format by the callers.
namespace Autodesk.DataExchange.Resources.Properties
{
    /// <summary>
    /// Each property returns fixed English text, and culture changes nothing. A resource class
    /// generated from a .resx file would instead look each string up through a ResourceManager for
    /// the current UI culture.
    /// </summary>
    public static class Resources
    {
        public static string ExchangeId => "ExchangeId";
        public static string DataExchangeCreationFailedUnknownError => "Exchange creation failed for an unknown reason.";
        public static string DataExchangeCreationFailedExchangeExists => "An exchange with this name already exists in the folder.";
        public static string ExchangeCreateFailed => "Failed to create the exchange.";
        public static string ExchangeUpdateFailed => "Failed to update the exchange.";
        public static string ExchangeLoadFailed => "Failed to load the exchange.";
        public static string CreatedNamedExchange => "Created exchange \"{0}\".";
        public static string ExchangeSuccessfullyLoaded => "Exchange loaded.";
        public static string UpdatedNamedExchange => "Updated exchange \"{0}\".";
        public static string GotLatestNamedExchange => "Got the latest version of exchange \"{0}\".";
        public static string NoChangesFoundInExchange_ => "No changes found in exchange \"{0}\".";
        public static string DeletedSelectedExchanges => "Deleted the selected exchanges.";
        public static string DeletingSelectedExchangesFailed => "Failed to delete the selected exchanges.";
        public static string SingleExchangeUpdatedInBackground => "Exchange \"{0}\" has a newer version.";
        public static string MultipleExchangesUpdatedInBackground => "Exchange \"{0}\" and {1} more have newer versions.";
        public static string ExchangeAlreadyDeletedRemoveFromList => "This exchange has been deleted. Remove it from the list.";
        public static string FolderPermissionDenied => "You do not have permission to write to this folder.";
        public static string ViewableGeneratingFailed => "Failed to generate the exchange's viewable.";
        public static string ElementsSkipped => "Some elements were skipped; the report lists them.";
        public static string ViewReport => "View report";
        public static string OperationFailed => "The operation failed.";
        public static string OperationFailedUnAuthorized => "The operation failed: you are not signed in.";
        public static string OperationFailedDenied => "The operation failed: access denied.";
        public static string Select3DView => "Select a 3D view.";
        public static string DocumentInEditMode => "Finish editing the document (edit mode) before this operation.";
        public static string DocumentEditModeLoadExchange => "Finish editing the document (edit mode) before loading an exchange.";
        public static string ViewNotModifiedMessage => "Nothing in the exchange's view has changed since the last update.";
    }
}
