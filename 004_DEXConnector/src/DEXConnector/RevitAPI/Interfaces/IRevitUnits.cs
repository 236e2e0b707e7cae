/*
 * Returns format options for a given spec type id.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitUnits
{
    IRevitFormatOptions GetFormatOptions(IRevitForgeTypeId specType);

    T GetNativeElement<T>();
}
