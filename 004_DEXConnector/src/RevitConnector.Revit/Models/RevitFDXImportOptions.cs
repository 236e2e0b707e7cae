/*
 * Wraps the FDXImportOptions that the given document creates. The properties pass straight through
 * to the native options, and the creation mode converts by enum member name.
 */
using Autodesk.Revit.DB;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Wraps the options of Revit's FDX import into a document.
/// </summary>
internal class RevitFDXImportOptions : IRevitFDXImportOptions
{
    private readonly FDXImportOptions _options;

    public RevitFDXImportOptions(IRevitDocument document)
    {
        // The options are created through the target document, so each wrapper is made for the
        // document it is given.
        _options = document.GetNativeElement<Document>().CreateFDXImportOptions();
    }

    public RevitElementCreationModeForImport CreationMode
    {
        // A name found in only one of RevitElementCreationModeForImport and FDXElementCreationMode
        // throws ArgumentException.
        get => System.Enum.Parse<RevitElementCreationModeForImport>(_options.CreationMode.ToString());
        set => _options.CreationMode = System.Enum.Parse<FDXElementCreationMode>(value.ToString());
    }

    public bool CreateLevels
    {
        get => _options.CreateLevels;
        set => _options.CreateLevels = value;
    }

    public string ExchangeId
    {
        get => _options.ExchangeId;
        set => _options.ExchangeId = value;
    }

    public Guid ExternalDataGUID
    {
        get => _options.ExternalDataGUID;
        set => _options.ExternalDataGUID = value;
    }

    public string Region
    {
        get => _options.Region;
        set => _options.Region = value;
    }

    /// <summary>
    /// Sets the log folder through the native method; the wrapper has no getter for it.
    /// </summary>
    public void SetLogOutputDirectory(string directory) => _options.SetLogOutputDirectory(directory);

    public T GetNativeElement<T>()
    {
        return (T)(object)_options;
    }
}
