using System;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.Revit.DB;

namespace RevitConnector.Updaters
{
    /// <summary>
    /// Runs when a view is renamed, added or deleted, and has the connector UI fetch the Advanced Create form again,
    /// so that its view list follows the model.
    /// </summary>
    internal class ViewUpdater : IUpdater
    {
        private readonly UpdaterId _updaterId;

        internal ViewUpdater(AddInId addInId)
        {
            _updaterId = new UpdaterId(addInId, new Guid("5d0f3b0e-7b1a-4c53-9a56-2f1e8c4d6a10"));
        }

        /// <summary>
        /// Gets or sets the bridge to the connector UI; null until the UI is shown.
        /// </summary>
        internal IInteropBridge InteropBridge { get; set; }

        public void Execute(UpdaterData data)
        {
            try
            {
                if (InteropBridge?.Initialized == true)
                {
                    InteropBridge.InvalidateCustomForm(CustomFormId.AdvancedCreateOptions);
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        public UpdaterId GetUpdaterId() => _updaterId;

        public ChangePriority GetChangePriority() => ChangePriority.Views;

        public string GetUpdaterName() => "Data Exchange View Updater";

        public string GetAdditionalInformation() => "Refreshes the views the Data Exchange connector offers when views are renamed, added or deleted.";
    }
}
