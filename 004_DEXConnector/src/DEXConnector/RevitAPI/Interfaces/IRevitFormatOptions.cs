/*
 * Gives the unit type id held by the format options.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFormatOptions
{
    IRevitForgeTypeId GetUnitTypeId();

    T GetNativeElement<T>();
}
