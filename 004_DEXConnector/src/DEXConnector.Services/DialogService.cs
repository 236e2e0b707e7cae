/*
 * Declares dialog operations: a save prompt returning a nullable bool, a message box mapping
 * DialogButtons to a DialogResult, and generic custom dialogs returning form data.
 */
namespace BaseRevitConnector.Services;

public enum DialogButtons
{
    OK,
    OKCancel,
    YesNo,
    YesNoCancel,
}

public enum DialogResult
{
    None,
    OK,
    Cancel,
    Yes,
    No,
}

interface IDialogService
{
    bool? ShowSaveDocumentDialog(string userId, nint? windowHandle);
    DialogResult ShowMessageDialog(string message, string title, DialogButtons buttons);
    T? ShowCustomDialog<T>(T formData, nint? windowHandle) where T : class;
}
