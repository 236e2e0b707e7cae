/*
 * Holds the settings Import and Update take: creation mode, level creation, exchange id, external
 * data GUID, region and log directory.
 */
using System;
using RevitConnector.RevitAPI.Enums;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFDXImportOptions
{
    RevitElementCreationModeForImport CreationMode { get; set; }

    bool CreateLevels { get; set; }

    string ExchangeId { get; set; }

    Guid ExternalDataGUID { get; set; }

    string Region { get; set; }

    void SetLogOutputDirectory(string directory);

    T GetNativeElement<T>();
}
