/*
 * Declares how a custom form reads Revit data: views and categories keyed by string id, visibility
 * filters for a 3D view, and thumbnail generation. Thumbnail generation returns a string, reports
 * the element count through an out parameter and raises OnThumbnailGenerated with a view.
 */
using System.Collections.Generic;
using BaseRevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.CustomForm;

/// <summary>
/// GenerateThumbnail takes this mode alongside both the category names and the visibility filter
/// ids.
/// </summary>
public enum ThumbnailFilterMode
{
    None,
    Category,
    Selection,
    RevitVisibilityFilter,
}

internal delegate void ThumbnailGeneratedEventHandler(IRevitView revitView);

internal interface ICustomFormDataSource
{
    event ThumbnailGeneratedEventHandler? OnThumbnailGenerated;

    IRevitDocument CurrentDocument { get; set; }
    Dictionary<string, string> GetAll3dViews();

    Dictionary<string, (string viewType, string viewName)> GetAllViews();

    Dictionary<string, string> GetAll3DCategories(string view3dId, bool excludeLinkedCategories = false);
    
    IEnumerable<IRevitVisibilityFilter> GetRevitVisibilityFilter(string view3dId);

    string GenerateThumbnail(string viewId, IEnumerable<string> categories, IEnumerable<long> visibilityFilters,
        ThumbnailFilterMode filter, bool isExcludeRevitLinkElements, out long elementCount);


    bool IsLinkedDocumentLoaded();
}
