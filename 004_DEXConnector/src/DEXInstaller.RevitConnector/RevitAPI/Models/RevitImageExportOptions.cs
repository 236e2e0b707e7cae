/*
 * Adapts Revit's ImageExportOptions to the wrapper's own enums. Each enum property converts on
 * read and on write through a pair of switch mappings, while FilePath, Zoom and PixelSize pass
 * straight through to the native object. All state lives in the one wrapped ImageExportOptions, so
 * a setter's effect shows at once through GetNativeElement. Every mapping sends a value it has no
 * case for to a fixed fallback instead of throwing, so reading or writing an unmatched enum value
 * never fails here.
 */
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using ImageFileType = RevitConnector.RevitAPI.Enums.ImageFileType;
using ImageResolution = RevitConnector.RevitAPI.Enums.ImageResolution;
using FitDirectionType = RevitConnector.RevitAPI.Enums.FitDirectionType;
using ZoomFitType = RevitConnector.RevitAPI.Enums.ZoomFitType;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitImageExportOptions : IImageExportOptions
    {
        /// <summary>
        /// The only store of option values; the wrapper keeps no copies, so changes made to the
        /// native object elsewhere also appear in the getters.
        /// </summary>
        private readonly ImageExportOptions _options;

        /// <summary>
        /// Starts from Revit's default ImageExportOptions.
        /// </summary>
        public RevitImageExportOptions()
        {
            _options = new ImageExportOptions();
        }

        /// <summary>
        /// A null argument is replaced with fresh defaults, so _options is never null after
        /// construction.
        /// </summary>
        public RevitImageExportOptions(ImageExportOptions options)
        {
            _options = options ?? new ImageExportOptions();
        }

        public string FilePath
        {
            get => _options.FilePath;
            set => _options.FilePath = value;
        }

        /// <summary>
        /// Reads and writes go through the range mappings; an unmatched native range reads as
        /// CurrentView.
        /// </summary>
        public ImageExportRange ExportRange
        {
            get => ConvertFromRevitImageExportRange(_options.ExportRange);
            set => _options.ExportRange = ConvertToRevitImageExportRange(value);
        }

        /// <summary>
        /// Passed through unchanged with no range check here, so any limit comes from the native
        /// setter.
        /// </summary>
        public int Zoom
        {
            get => _options.Zoom;
            set => _options.Zoom = value;
        }

        /// <summary>
        /// This property and ShadowViewsFileType each hold the file type for their own group of
        /// views, but both use the same two mappings.
        /// </summary>
        public ImageFileType HLRandWFViewsFileType
        {
            get => ConvertFromRevitImageFileType(_options.HLRandWFViewsFileType);
            set => _options.HLRandWFViewsFileType = ConvertToRevitImageFileType(value);
        }

        public ImageResolution ImageResolution
        {
            get => ConvertFromRevitImageResolution(_options.ImageResolution);
            set => _options.ImageResolution = ConvertToRevitImageResolution(value);
        }

        public FitDirectionType FitDirection
        {
            get => ConvertFromRevitFitDirectionType(_options.FitDirection);
            set => _options.FitDirection = ConvertToRevitFitDirectionType(value);
        }

        /// <summary>
        /// Passed through unchanged like Zoom, with no validation in the wrapper.
        /// </summary>
        public int PixelSize
        {
            get => _options.PixelSize;
            set => _options.PixelSize = value;
        }

        public ImageFileType ShadowViewsFileType
        {
            get => ConvertFromRevitImageFileType(_options.ShadowViewsFileType);
            set => _options.ShadowViewsFileType = ConvertToRevitImageFileType(value);
        }

        /// <summary>
        /// An unmatched native zoom type reads as FitToPage, and an unmatched wrapper value writes
        /// FitToPage.
        /// </summary>
        public ZoomFitType ZoomType
        {
            get => ConvertFromRevitZoomFitType(_options.ZoomType);
            set => _options.ZoomType = ConvertToRevitZoomFitType(value);
        }

        /// <summary>
        /// A null or empty list returns early without touching the options, so any view set
        /// assigned earlier is kept. Each id must wrap a native ElementId for the cast to succeed.
        /// </summary>
        public void SetViewsAndSheets(IList<IRevitElementId> viewIds)
        {
            if (viewIds == null || viewIds.Count == 0)
                return;

            // Unwraps each id into a new list in the caller's order before Revit sees it.
            var nativeViewIds = viewIds.Select(v => v.GetNativeElement<ElementId>()).ToList();
            _options.SetViewsAndSheets(nativeViewIds);
        }

        /// <summary>
        /// Maps native to wrapper by matching names. A native value with no case here reads as PNG,
        /// hiding the real value from the caller.
        /// </summary>
        private ImageFileType ConvertFromRevitImageFileType(Autodesk.Revit.DB.ImageFileType revitFileType)
        {
            switch (revitFileType)
            {
                case Autodesk.Revit.DB.ImageFileType.BMP:
                    return ImageFileType.BMP;
                case Autodesk.Revit.DB.ImageFileType.JPEGLossless:
                    return ImageFileType.JPEGLossless;
                case Autodesk.Revit.DB.ImageFileType.JPEGMedium:
                    return ImageFileType.JPEGMedium;
                case Autodesk.Revit.DB.ImageFileType.JPEGSmallest:
                    return ImageFileType.JPEGSmallest;
                case Autodesk.Revit.DB.ImageFileType.PNG:
                    return ImageFileType.PNG;
                case Autodesk.Revit.DB.ImageFileType.TARGA:
                    return ImageFileType.TARGA;
                case Autodesk.Revit.DB.ImageFileType.TIFF:
                    return ImageFileType.TIFF;
                default:
                    return ImageFileType.PNG; // Default fallback
            }
        }

        /// <summary>
        /// Inverse of the mapping above. A wrapper value outside the seven cases, such as an
        /// integer cast to the enum, writes PNG, so reading the property back gives PNG rather than
        /// the value set.
        /// </summary>
        private Autodesk.Revit.DB.ImageFileType ConvertToRevitImageFileType(ImageFileType wrapperFileType)
        {
            switch (wrapperFileType)
            {
                case ImageFileType.BMP:
                    return Autodesk.Revit.DB.ImageFileType.BMP;
                case ImageFileType.JPEGLossless:
                    return Autodesk.Revit.DB.ImageFileType.JPEGLossless;
                case ImageFileType.JPEGMedium:
                    return Autodesk.Revit.DB.ImageFileType.JPEGMedium;
                case ImageFileType.JPEGSmallest:
                    return Autodesk.Revit.DB.ImageFileType.JPEGSmallest;
                case ImageFileType.PNG:
                    return Autodesk.Revit.DB.ImageFileType.PNG;
                case ImageFileType.TARGA:
                    return Autodesk.Revit.DB.ImageFileType.TARGA;
                case ImageFileType.TIFF:
                    return Autodesk.Revit.DB.ImageFileType.TIFF;
                default:
                    return Autodesk.Revit.DB.ImageFileType.PNG;
            }
        }

        /// <summary>
        /// Four resolutions map by name, and anything else reads as DPI_150. For example, a native
        /// value with no case reads as DPI_150, and writing that back stores DPI_150 natively,
        /// replacing the original value.
        /// </summary>
        private ImageResolution ConvertFromRevitImageResolution(Autodesk.Revit.DB.ImageResolution revitResolution)
        {
            switch (revitResolution)
            {
                case Autodesk.Revit.DB.ImageResolution.DPI_72:
                    return ImageResolution.DPI_72;
                case Autodesk.Revit.DB.ImageResolution.DPI_150:
                    return ImageResolution.DPI_150;
                case Autodesk.Revit.DB.ImageResolution.DPI_300:
                    return ImageResolution.DPI_300;
                case Autodesk.Revit.DB.ImageResolution.DPI_600:
                    return ImageResolution.DPI_600;
                default:
                    return ImageResolution.DPI_150; // Default fallback
            }
        }

        /// <summary>
        /// Mirrors the read mapping; an unmatched wrapper value is stored as DPI_150.
        /// </summary>
        private Autodesk.Revit.DB.ImageResolution ConvertToRevitImageResolution(ImageResolution wrapperResolution)
        {
            switch (wrapperResolution)
            {
                case ImageResolution.DPI_72:
                    return Autodesk.Revit.DB.ImageResolution.DPI_72;
                case ImageResolution.DPI_150:
                    return Autodesk.Revit.DB.ImageResolution.DPI_150;
                case ImageResolution.DPI_300:
                    return Autodesk.Revit.DB.ImageResolution.DPI_300;
                case ImageResolution.DPI_600:
                    return Autodesk.Revit.DB.ImageResolution.DPI_600;
                default:
                    return Autodesk.Revit.DB.ImageResolution.DPI_150; // Default fallback
            }
        }

        /// <summary>
        /// The wrapper type is ImageExportRange while the native one is ExportRange. Unmatched
        /// native values read as CurrentView.
        /// </summary>
        private ImageExportRange ConvertFromRevitImageExportRange(Autodesk.Revit.DB.ExportRange revitExportRange)
        {
            switch (revitExportRange)
            {
                case Autodesk.Revit.DB.ExportRange.CurrentView:
                    return ImageExportRange.CurrentView;
                case Autodesk.Revit.DB.ExportRange.VisibleRegionOfCurrentView:
                    return ImageExportRange.VisibleRegionOfCurrentView;
                case Autodesk.Revit.DB.ExportRange.SetOfViews:
                    return ImageExportRange.SetOfViews;
                default:
                    return ImageExportRange.CurrentView; // Default fallback
            }
        }

        /// <summary>
        /// Unmatched wrapper values write CurrentView, so an out-of-range value silently becomes
        /// CurrentView instead of failing.
        /// </summary>
        private Autodesk.Revit.DB.ExportRange ConvertToRevitImageExportRange(ImageExportRange wrapperExportRange)
        {
            switch (wrapperExportRange)
            {
                case ImageExportRange.CurrentView:
                    return Autodesk.Revit.DB.ExportRange.CurrentView;
                case ImageExportRange.VisibleRegionOfCurrentView:
                    return Autodesk.Revit.DB.ExportRange.VisibleRegionOfCurrentView;
                case ImageExportRange.SetOfViews:
                    return Autodesk.Revit.DB.ExportRange.SetOfViews;
                default:
                    return Autodesk.Revit.DB.ExportRange.CurrentView; // Default fallback
            }
        }

        /// <summary>
        /// Two directions map by name; anything else reads as Horizontal.
        /// </summary>
        private FitDirectionType ConvertFromRevitFitDirectionType(Autodesk.Revit.DB.FitDirectionType revitFitDirection)
        {
            switch (revitFitDirection)
            {
                case Autodesk.Revit.DB.FitDirectionType.Horizontal:
                    return FitDirectionType.Horizontal;
                case Autodesk.Revit.DB.FitDirectionType.Vertical:
                    return FitDirectionType.Vertical;
                default:
                    return FitDirectionType.Horizontal; // Default fallback
            }
        }

        /// <summary>
        /// Unmatched wrapper values write Horizontal.
        /// </summary>
        private Autodesk.Revit.DB.FitDirectionType ConvertToRevitFitDirectionType(FitDirectionType wrapperFitDirection)
        {
            switch (wrapperFitDirection)
            {
                case FitDirectionType.Horizontal:
                    return Autodesk.Revit.DB.FitDirectionType.Horizontal;
                case FitDirectionType.Vertical:
                    return Autodesk.Revit.DB.FitDirectionType.Vertical;
                default:
                    return Autodesk.Revit.DB.FitDirectionType.Horizontal; // Default fallback
            }
        }

        /// <summary>
        /// Unmatched native values read as FitToPage.
        /// </summary>
        private ZoomFitType ConvertFromRevitZoomFitType(Autodesk.Revit.DB.ZoomFitType revitZoomFitType)
        {
            switch (revitZoomFitType)
            {
                case Autodesk.Revit.DB.ZoomFitType.FitToPage:
                    return ZoomFitType.FitToPage;
                case Autodesk.Revit.DB.ZoomFitType.Zoom:
                    return ZoomFitType.Zoom;
                default:
                    return ZoomFitType.FitToPage; // Default fallback
            }
        }

        /// <summary>
        /// Unmatched wrapper values write FitToPage.
        /// </summary>
        private Autodesk.Revit.DB.ZoomFitType ConvertToRevitZoomFitType(ZoomFitType wrapperZoomFitType)
        {
            switch (wrapperZoomFitType)
            {
                case ZoomFitType.FitToPage:
                    return Autodesk.Revit.DB.ZoomFitType.FitToPage;
                case ZoomFitType.Zoom:
                    return Autodesk.Revit.DB.ZoomFitType.Zoom;
                default:
                    return Autodesk.Revit.DB.ZoomFitType.FitToPage; // Default fallback
            }
        }

        /// <summary>
        /// Returns the same ImageExportOptions instance the properties edit, so later setter calls
        /// still change it. A T it can't be cast to throws InvalidCastException.
        /// </summary>
        public T GetNativeElement<T>()
        {
            return (T)(object)_options;
        }
    }
}
