using Autodesk.Revit.DB.Events;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Provides data for the document reloaded latest event.
/// </summary>
internal class RevitDocumentReloadedLatestEventArgs : IDocumentReloadedLatestEventArgs
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="RevitDocumentReloadedLatestEventArgs" /> class.
    /// </summary>
    /// <param name="documentReloadedLatestEventArgs">The <see cref="DocumentReloadedLatestEventArgs" /> object.</param>
    public RevitDocumentReloadedLatestEventArgs(DocumentReloadedLatestEventArgs documentReloadedLatestEventArgs)
    {
        DocumentReloadedLatestEventArgs = documentReloadedLatestEventArgs;
    }

    /// <summary>
    ///     Gets the <see cref="DocumentReloadedLatestEventArgs" /> object.
    /// </summary>
    public DocumentReloadedLatestEventArgs DocumentReloadedLatestEventArgs { get; }

    /// <summary>
    ///     Gets the <see cref="IRevitDocument" /> object.
    /// </summary>
    public IRevitDocument RevitDocument =>
        new RevitDocument(DocumentReloadedLatestEventArgs.Document);

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        // This returns the wrapped event args, not the reloaded document; use RevitDocument for
        // that. Each read of RevitDocument builds a new wrapper, so two reads give distinct
        // objects.
        return (T)(object)DocumentReloadedLatestEventArgs;
    }
}
