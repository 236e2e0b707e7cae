/*
 * Created-event data, exposing only the native event arguments.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IDocumentCreatedEventArgs
{
    T GetNativeElement<T>();
}
