/*
 * Describes the image export settings that IRevitDocument.ExportImage takes: file path, zoom, file
 * types for two view kinds, resolution, fit direction, pixel size, zoom type and target views.
 */
namespace RevitConnector.RevitAPI.Interfaces;

using System.Collections.Generic;

using Enums;

internal interface IImageExportOptions
{
    string FilePath { get; set; }
    int Zoom { get; set; }
    ImageFileType HLRandWFViewsFileType { get; set; }
    ImageResolution ImageResolution { get; set; }
    FitDirectionType FitDirection { get; set; }
    int PixelSize { get; set; }
    ImageFileType ShadowViewsFileType { get; set; }
    ZoomFitType ZoomType { get; set; }

    void SetViewsAndSheets(IList<IRevitElementId> viewIds);

    T GetNativeElement<T>();
}
