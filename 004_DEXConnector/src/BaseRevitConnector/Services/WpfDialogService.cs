/*
 * Shows real WPF dialogs to users. The save-document dialog gets a view model built from the user
 * id and the dialog's Close method, an optional owner window and the injected storage, and is then
 * shown modally. Message dialogs convert the button and result enums to and from MessageBox
 * values. Custom dialogs throw NotImplementedException.
 */
using Autodesk.DataExchange.Core.Interface;
using static RevitConnector.Helpers.Utilities;
using RevitConnector.View;
using RevitConnector.ViewModels;
using System;
using System.Windows;

namespace BaseRevitConnector.Services
{
    /// <summary>
    /// WPF implementation of IDialogService for production use.
    /// Shows actual WPF dialogs to users.
    /// </summary>
    internal class WpfDialogService : IDialogService
    {
        private readonly IStorage _storage;

        public WpfDialogService(IStorage storage)
        {
            // A null storage is rejected here, so the save dialog's view model always receives a
            // storage.
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public bool? ShowSaveDocumentDialog(string userId, IntPtr? windowHandle)
        {
            try
            {
                var dialog = new SaveRevitDocumentDialog();
                var viewModel = new SaveRevitDocumentDialogViewModel(userId, dialog.Close);
                dialog.DataContext = viewModel;

                // Owner is set only when a handle is given. Otherwise the dialog opens with no
                // owner.
                if (windowHandle.HasValue)
                {
                    SetWindowOwnership(dialog, windowHandle);
                }

                // Storage is assigned before ShowDialog, so the view model already has it while
                // the dialog is open.
                viewModel.Storage = _storage;
                return dialog.ShowDialog();
            }
            catch (Exception)
            {
                // Any failure returns null, so callers see a dialog with no result rather than an
                // exception.
                return null;
            }
        }

        public DialogResult ShowMessageDialog(string message, string title, DialogButtons buttons)
        {
            var wpfButtons = ConvertToWpfButtons(buttons);
            var result = MessageBox.Show(message, title, wpfButtons);
            return ConvertFromWpfResult(result);
        }

        public T ShowCustomDialog<T>(T formData, IntPtr? windowHandle) where T : class
        {
            throw new NotImplementedException("Custom dialogs not yet implemented. Extend this method for specific dialog types.");
        }

        private static MessageBoxButton ConvertToWpfButtons(DialogButtons buttons)
        {
            // Any unmapped value falls back to a plain OK button.
            return buttons switch
            {
                DialogButtons.OK => MessageBoxButton.OK,
                DialogButtons.OKCancel => MessageBoxButton.OKCancel,
                DialogButtons.YesNo => MessageBoxButton.YesNo,
                DialogButtons.YesNoCancel => MessageBoxButton.YesNoCancel,
                _ => MessageBoxButton.OK
            };
        }

        private static DialogResult ConvertFromWpfResult(MessageBoxResult result)
        {
            // Results other than OK, Cancel, Yes and No, such as None, map to DialogResult.None.
            return result switch
            {
                MessageBoxResult.OK => DialogResult.OK,
                MessageBoxResult.Cancel => DialogResult.Cancel,
                MessageBoxResult.Yes => DialogResult.Yes,
                MessageBoxResult.No => DialogResult.No,
                _ => DialogResult.None
            };
        }
    }
}
