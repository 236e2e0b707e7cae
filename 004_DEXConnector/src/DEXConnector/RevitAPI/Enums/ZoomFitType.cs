/*
 * Image zoom kinds FitToPage 0 and Zoom 1, used by IImageExportOptions.ZoomType.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum ZoomFitType
{
    FitToPage = 0,
    Zoom = 1,
}
