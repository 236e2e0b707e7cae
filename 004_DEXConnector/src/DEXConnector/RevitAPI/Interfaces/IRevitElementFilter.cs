/*
 * Base for element filters, exposing only the native filter object.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitElementFilter
{
    T GetNativeElement<T>();
}
