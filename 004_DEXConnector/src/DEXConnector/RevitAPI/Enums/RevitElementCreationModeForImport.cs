/*
 * Import creation modes for IRevitFDXImportOptions.CreationMode, implicitly numbered 0 and 1.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitElementCreationModeForImport
{
    OneElementPerType,
    OneElementPerTopLevelChild,
}
