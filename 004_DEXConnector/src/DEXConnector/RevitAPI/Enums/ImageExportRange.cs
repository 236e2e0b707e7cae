/*
 * Image export scopes: current view, its visible region, or a set of views.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum ImageExportRange
{    
    CurrentView = 0,
    VisibleRegionOfCurrentView = 1,
    SetOfViews = 2,
}
