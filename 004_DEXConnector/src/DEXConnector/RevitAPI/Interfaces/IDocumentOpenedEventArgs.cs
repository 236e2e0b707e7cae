/*
 * Opened-event data, exposing only the native event arguments.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IDocumentOpenedEventArgs
{
    T GetNativeElement<T>();
}
