using Autodesk.Revit.DB.Events;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Provides data for the document opened event.
/// </summary>
internal class RevitDocumentOpenedEventArgs : IDocumentOpenedEventArgs
{
    public RevitDocumentOpenedEventArgs(DocumentOpenedEventArgs documentOpenedEventArgs)
    {
        DocumentOpenedEventArgs = documentOpenedEventArgs;
    }

    /// <summary>
    ///     Gets the <see cref="DocumentOpenedEventArgs" /> object.
    /// </summary>
    public DocumentOpenedEventArgs DocumentOpenedEventArgs { get; }

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        return (T)(object)DocumentOpenedEventArgs;
    }
}
