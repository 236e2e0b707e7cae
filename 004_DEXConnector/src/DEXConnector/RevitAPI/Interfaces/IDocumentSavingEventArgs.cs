/*
 * Saving-event data, exposing only the native event arguments.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IDocumentSavingEventArgs
{
    T GetNativeElement<T>();
}
