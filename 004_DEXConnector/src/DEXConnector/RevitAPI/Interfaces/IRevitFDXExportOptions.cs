/*
 * Holds the settings IRevitDocument.Export takes: view id, incremental flag, log verbosity and
 * path, room export, region and category filter.
 */
using RevitConnector.RevitAPI.Enums;
using Autodesk.Revit.DB;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFDXExportOptions
{
    IRevitElementId ViewId { get; set; }

    bool IsIncrementalExport { get; set; }

    RevitFDXLogVerbosity LogVerbosity { get; set; }

    string LogOutputPath { get; set; }

    bool ExportRooms { get; set; }

    string Region { get; set; }

    IRevitElementFilter CategoryFilter {  get; set; }

    T GetNativeElement<T>();
}
