/*
 * Wraps a Revit category: its element id, name and native object.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitCategory
{
    IRevitElementId Id { get; }

    string Name { get; }

    T GetNativeElement<T>();
}
