using Autodesk.DataExchange.Core.Interface;
using System;
using System.Collections.Generic;

namespace BaseRevitConnector.Services
{
    /// <summary>
    /// Mock implementation of IDialogService for testing.
    /// Records all dialog calls for test verification without showing UI.
    /// </summary>
    internal class MockDialogService : IDialogService
    {
        /// <summary>
        /// All dialog calls recorded during test execution.
        /// </summary>
        public List<DialogCall> DialogCalls { get; } = new List<DialogCall>();

        /// <summary>
        /// Configurable response for ShowSaveDocumentDialog.
        /// Default is null.
        /// </summary>
        public bool? SaveDocumentDialogResponse { get; set; }

        /// <summary>
        /// Configurable response for ShowMessageDialog.
        /// Default is DialogResult.OK.
        /// </summary>
        public DialogResult MessageDialogResponse { get; set; } = DialogResult.OK;

        /// <summary>
        /// Configurable response for ShowCustomDialog.
        /// Default is null.
        /// </summary>
        public object? CustomDialogResponse { get; set; }

        /// <summary>
        /// Every call is recorded before the configured response is returned, so tests can check
        /// both arguments and call order.
        /// </summary>
        public bool? ShowSaveDocumentDialog(string userId, IntPtr? windowHandle)
        {
            DialogCalls.Add(new DialogCall
            {
                Type = "SaveDocument",
                UserId = userId,
                WindowHandle = windowHandle
            });

            // Null unless a test sets SaveDocumentDialogResponse.
            return SaveDocumentDialogResponse;
        }

        public DialogResult ShowMessageDialog(string message, string title, DialogButtons buttons)
        {
            DialogCalls.Add(new DialogCall
            {
                Type = "Message",
                Message = message,
                Title = title,
                Buttons = buttons
            });

            return MessageDialogResponse;
        }

        public T? ShowCustomDialog<T>(T formData, IntPtr? windowHandle) where T : class
        {
            DialogCalls.Add(new DialogCall
            {
                Type = "Custom",
                FormData = formData,
                WindowHandle = windowHandle
            });

            // A configured response that is not a T yields null through "as" rather than throwing.
            return CustomDialogResponse as T;
        }

        /// <summary>
        /// Resets the mock service state.
        /// </summary>
        public void Reset()
        {
            // Restores the same defaults as the property initializers, so a reset mock behaves
            // like a fresh one.
            DialogCalls.Clear();
            SaveDocumentDialogResponse = null;
            MessageDialogResponse = DialogResult.OK;
            CustomDialogResponse = null;
        }
    }

    /// <summary>
    /// Records details of a dialog call for test verification.
    /// </summary>
    public class DialogCall
    {
        /// <summary>
        /// One of "SaveDocument", "Message" or "Custom". Only the fields for that kind are filled,
        /// and the rest stay null.
        /// </summary>
        public string Type { get; set; }

        // SaveDocument dialog parameters
        public string? UserId { get; set; }

        // Message dialog parameters
        public string? Message { get; set; }
        public string? Title { get; set; }
        public DialogButtons? Buttons { get; set; }

        // Custom dialog parameters
        public object? FormData { get; set; }

        // Common parameters
        public IntPtr? WindowHandle { get; set; }
    }
}
