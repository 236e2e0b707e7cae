using System;
using Autodesk.DataExchange.Core.Interface;
using RevitConnector.UI;

namespace RevitConnector.ViewModels
{
    /// <summary>
    /// The dialog that asks to save the document before an exchange is created or updated; with "always save"
    /// ticked, the choice is kept in the SDK storage ("AutoSaveDocuments" + user id) and the dialog is not shown again.
    /// </summary>
    internal class SaveRevitDocumentDialogViewModel
    {
        private readonly string _userId;
        private readonly Action _close;

        internal SaveRevitDocumentDialogViewModel(string userId, Action close)
        {
            _userId = userId;
            _close = close;
            SaveCommand = new RelayCommand<object>(_ => Close(true));
            CancelCommand = new RelayCommand<object>(_ => Close(false));
        }

        public IStorage Storage { get; set; }

        public bool IsAutoSave { get; set; }

        /// <summary>
        /// Gets the choice: true to save, false when cancelled, null while the dialog is open.
        /// </summary>
        public bool? Result { get; private set; }

        public RelayCommand<object> SaveCommand { get; }

        public RelayCommand<object> CancelCommand { get; }

        private void Close(bool save)
        {
            Result = save;
            if (save && IsAutoSave && Storage != null)
            {
                Storage.Add("AutoSaveDocuments" + _userId, new AutoSave { IsAutoSave = true });
                Storage.Save();
            }

            _close?.Invoke();
        }
    }
}
