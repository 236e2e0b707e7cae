/*
 * Wraps one FDXExportOptions object created with the wrapper. Each property reads or writes the
 * native options, converting element ids, the category filter and the log verbosity enum between
 * wrapper and native types.
 */
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Wraps the options of Revit's FDX export.
/// </summary>
internal class RevitFDXExportOptions : IRevitFDXExportOptions
{
    private readonly FDXExportOptions _options = new();
    /// <summary>
    /// Kept so that the getter returns the wrapper that was set, since the native options hold only
    /// the native filter.
    /// </summary>
    private IRevitElementFilter _categoryFilter;

    public IRevitElementId ViewId
    {
        get => new RevitElementId(_options.ViewId);
        // A null id is stored as InvalidElementId, so the getter then returns a wrapper of the
        // invalid id, not null.
        set => _options.ViewId = value?.GetNativeElement<ElementId>() ?? ElementId.InvalidElementId;
    }

    public bool IsIncrementalExport
    {
        get => _options.IsIncrementalExport;
        set => _options.IsIncrementalExport = value;
    }

    public RevitFDXLogVerbosity LogVerbosity
    {
        // Converts by member name, so a name found in only one of the two enums throws
        // ArgumentException.
        get => System.Enum.Parse<RevitFDXLogVerbosity>(_options.LogVerbosity.ToString());
        set => _options.LogVerbosity = System.Enum.Parse<FDXLogVerbosity>(value.ToString());
    }

    public string LogOutputPath
    {
        get => _options.LogOutputPath;
        set => _options.LogOutputPath = value;
    }

    public bool ExportRooms
    {
        get => _options.ExportRooms;
        set => _options.ExportRooms = value;
    }

    public string Region
    {
        get => _options.Region;
        set => _options.Region = value;
    }

    public IRevitElementFilter CategoryFilter
    {
        get => _categoryFilter;
        set
        {
            _categoryFilter = value;
            _options.CategoryFilter = value?.GetNativeElement<ElementFilter>();
        }
    }

    public T GetNativeElement<T>()
    {
        return (T)(object)_options;
    }
}
