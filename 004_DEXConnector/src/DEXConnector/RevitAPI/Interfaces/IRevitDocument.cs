/*
 * Wraps a Revit document: state flags, saving and closing, element lookup, exchange import, update
 * and unload, family import and placement, element transforms, exchange-to-group mapping,
 * visibility toggling, view lookup, units and image export. Most members take or return the other
 * wrapper interfaces, and GetNativeElement<T> gives access to the native object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.DataExchange.Core;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.UI;

namespace RevitConnector.RevitAPI.Interfaces;
internal interface IRevitDocument
{
    string Title { get; }

    string PathName { get; }

    bool IsModified { get; }

    bool IsModifiable { get; }

    bool IsWorkshared { get; }

    bool IsReadOnlyFile { get; }

    string ProjectInformationUniqueId { get; }

    bool IsFamilyDocument { get; }

    bool IsDocumentSaved();

    void Save();

    void DocumentSaveAs();

    /// <summary>
    /// The two lookups take either a wrapped id or a raw long value.
    /// </summary>
    IRevitElement GetElement(IRevitElementId elementId);

    IRevitElement GetElement(long elementId);

    void Regenerate();

    void Delete(IRevitElementId elementId);

    bool Export(string exchangeUrl, IRevitFDXExportOptions options);

    IRevitFDXImportOptions CreateFDXImportOptions();

    /// <summary>
    /// Import and Update take an exchange URL plus options from CreateFDXImportOptions and return a
    /// list of element ids.
    /// </summary>
    IList<IRevitElementId> Import(string exchangeUrl, IRevitFDXImportOptions options);

    /// <summary>
    /// Both family methods take lists of strings grouped under string keys and return pairs of
    /// element id and exchange id; ImportInFamily also returns the exchange geometry center, and
    /// centerAtOrigin defaults to false.
    /// </summary>
    List<(IRevitElementId iElementId, string exchangeId)> UpdateInFamily(
        string exchangeId,
        Dictionary<string, List<string>> exchangeFiles,
        bool centerAtOrigin = false
    );

    (List<(IRevitElementId iElementId, string exchangeId)> newElementIds, IXYZProxy exchangeGeometryCenter) ImportInFamily(
        Dictionary<string,List<string>> exchangeFiles,
        bool centerAtOrigin = false
    );

    IList<IRevitElementId> Update(string exchangeUrl, IRevitFDXImportOptions options);

    IRevitUnits GetUnits();

    Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges);

    Task<bool> SelectExchangeElements(List<string> exchangeIds);

    IRevitView3D GetDefault3DView();

    List<IRevitElementId> GetElementsCategories(List<IRevitElementId> revitElementIds);

    IRevitView3D Get3DView(long elementId);

    IRevitView GetView(long elementId);

    IEnumerable<IRevitView3D> Get3DViews();

    IEnumerable<IRevitView> GetAllViews();

    IXYZProxy GetBasePoint(RevitBuiltInCategory category);

    (IXYZProxy moveVector, double rotationAngle)? GetGeoLocationTransform();

    /// <summary>
    /// TransformElements takes two points and TransformElementsAtZero takes one; RotateElements
    /// turns elements by angle about the axis from axisStart to axisEnd.
    /// </summary>
    void TransformElements(List<IRevitElementId> ielementIds, IXYZProxy point1, IXYZProxy point2);

    void TransformElementsAtZero(List<IRevitElementId> ielementIds, IXYZProxy point);

    void RotateElements(List<IRevitElementId> ielementIds, IXYZProxy axisStart, IXYZProxy axisEnd, double angle);

    IXYZProxy PickPoint(string message);

    /// <summary>
    /// These three read, set and remove the link between an exchange id and a group.
    /// </summary>
    IRevitGroup GetExchangeMappedGroup(string exchangeId);

    void MapExchangeGroup(string exchangeId, IRevitElementId groupId);

    void UnMapExchangeGroup(string exchangeId);

    IRevitGroup CreateGroup(List<IRevitElementId> elementIds);

    List<IRevitGroup> GetGroupsByType(IRevitGroupType groupType);

    bool GroupNameExists(string groupName);

    IRevitElementId GetInvalidElementId();
    
    bool IsValidObject();

    /// <summary>
    /// The overloads select elements by exchange id or by element id; hide chooses whether to hide
    /// or show them.
    /// </summary>
    bool ToggleVisibilityExchangeElements(List<string> exchangeIds,
        bool hide);

    bool ToggleVisibilityExchangeElements(IEnumerable<IRevitElementId> ielementIds,
        bool hide);

    IRevitForgeTypeId GetLengthUnit();

    void ExportImage(IImageExportOptions imageExportOptions);

    bool IsLinkedDocumentLoaded();

    IRevitView ActiveView { get; }

    IRevitView GetActiveGraphicalView();

    string GetCurrentLengthUnit();

    double ConvertToLengthUnit(double value);

    IEnumerable<IRevitElement> GetExchangeElements(params string[] exchangeIds);
    
    void SaveAs(string filePath);

    void Close(bool save);

    IRevitElementId LoadFamily(string familyFilePath, bool overwriteExisting = false);

    IRevitElementId PlaceFamilyInstance(IRevitElementId familySymbolId, IXYZProxy location);
    IXYZProxy GetElementsBoundingBoxCenter(List<IRevitElementId> elementIds);

    T GetNativeElement<T>();
}
