using Autodesk.Revit.DB.Events;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Provides data for the document closing event.
/// </summary>
internal class RevitDocumentClosingEventArgs : IDocumentClosingEventArgs
{
    public RevitDocumentClosingEventArgs(DocumentClosingEventArgs documentClosingEventArgs)
    {
        DocumentClosingEventArgs = documentClosingEventArgs;
    }

    /// <summary>
    ///     Gets the <see cref="DocumentClosingEventArgs" /> object.
    /// </summary>
    public DocumentClosingEventArgs DocumentClosingEventArgs { get; }

    /// <summary>
    ///     Gets the <see cref="IRevitDocument" /> object.
    /// </summary>
    public IRevitDocument RevitDocument =>
        new RevitDocument(DocumentClosingEventArgs.Document);

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        return (T)(object)DocumentClosingEventArgs;
    }
}
