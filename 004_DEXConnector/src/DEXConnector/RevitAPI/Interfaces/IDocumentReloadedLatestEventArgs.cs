/*
 * Reload-latest event data: the document wrapper plus the native arguments.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IDocumentReloadedLatestEventArgs
{
    IRevitDocument RevitDocument { get; }

    T GetNativeElement<T>();
}
