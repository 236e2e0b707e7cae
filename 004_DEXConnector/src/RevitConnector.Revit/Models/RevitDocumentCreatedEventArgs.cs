using Autodesk.Revit.DB.Events;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Provides data for the document created event.
/// </summary>
internal class RevitDocumentCreatedEventArgs : IDocumentCreatedEventArgs
{
    public RevitDocumentCreatedEventArgs(DocumentCreatedEventArgs documentCreatedEventArgs)
    {
        DocumentCreatedEventArgs = documentCreatedEventArgs;
    }

    /// <summary>
    ///     Gets the <see cref="DocumentCreatedEventArgs" /> object.
    /// </summary>
    public DocumentCreatedEventArgs DocumentCreatedEventArgs { get; }

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        return (T)(object)DocumentCreatedEventArgs;
    }
}
