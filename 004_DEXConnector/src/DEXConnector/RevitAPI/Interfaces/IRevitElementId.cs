/*
 * Wraps an element id whose numeric Value is a long.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitElementId
{
    long Value { get; }

    string ToString();

    T GetNativeElement<T>();
}
