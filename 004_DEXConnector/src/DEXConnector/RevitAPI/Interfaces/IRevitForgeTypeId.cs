/*
 * Wraps a type identifier, exposing its string TypeId.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitForgeTypeId
{
    string TypeId { get; }

    T GetNativeElement<T>();
}
