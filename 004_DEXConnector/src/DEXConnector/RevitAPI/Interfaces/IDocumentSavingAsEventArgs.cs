/*
 * Save-as event data, exposing only the native event arguments.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IDocumentSavingAsEventArgs
{
    T GetNativeElement<T>();
}
