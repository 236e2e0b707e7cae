using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.CustomForm;
using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Models;
using BaseRevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.CustomForm
{
    /// <summary>
    /// CustomFormDataSource is used to get required DMA data from Revit for the custom form
    /// </summary>
    internal class CustomFormDataSource : ICustomFormDataSource
    {
        /// <summary>
        /// Null until CurrentDocument is assigned. While it is null, the view queries return empty
        /// collections and IsLinkedDocumentLoaded returns false.
        /// </summary>
        private IRevitDocument? document;
        private IRevitApplication? revitApplication;
        
        /// <summary>
        /// Gets or sets the current Revit document
        /// </summary>
        public IRevitDocument? CurrentDocument { get => document; set => document = value; }

        private readonly IRevitAPI revitAPI;
        private readonly Autodesk.DataExchange.Core.Interface.ILogger? logger;

        /// <summary>
        /// Event is triggered when thumbnail is generated. 
        /// Subscribe to this event to process the Thumbnail.
        /// </summary>
        public event ThumbnailGeneratedEventHandler? OnThumbnailGenerated;

        /// <summary>
        /// Ininitializes a new instance of <see cref="CustomFormDataSource"/>
        /// </summary>
        /// <param name="application"> Instance of <see cref="RevitApplication"/> (SDK Wrapper)</param>
        /// <param name="revitAPI"><see cref="IRevitAPI"/> for wrapper</param>
        internal CustomFormDataSource(IRevitApplication application, IRevitAPI revitAPI, Autodesk.DataExchange.Core.Interface.ILogger? logger)
        {
            revitApplication = application;
            this.revitAPI = revitAPI;
            this.logger = logger;
        }

        #region View Settings

        /// <summary>
        /// Gets the 3D view IDs and Names
        /// </summary>
        public Dictionary<string, string> GetAll3dViews()
        {
            if (document == null)
            {
                return new Dictionary<string, string>();
            }

            return document.Get3DViews().ToDictionary(v => v.Id.ToString(), v => v.Name);
        }

        /// <summary>        
        /// Gets the view IDs, Names and ViewTypes
        /// </summary>
        public Dictionary<string, (string viewType, string viewName)> GetAllViews()
        {
            if (document == null)
            {
                return new Dictionary<string, (string viewType, string viewName)>();
            }

            return document.GetAllViews().ToDictionary(v => v.Id.ToString(), v => (v.ViewType.ToString(), v.Name));
        }
       
        /// <summary>
        /// Gets categories to be used for isolation, category selection and other processing steps in custom forms.
        /// </summary>
        public Dictionary<string, string> GetAll3DCategories(string viewId, bool excludeLinkedCategories = false)
        {
            if (document == null)
            {
                return new Dictionary<string, string>();
            }

            var view = GetViewFromId(document, viewId);
            if (view == null)
                return new Dictionary<string, string>();

            // Only use excludeLinkedCategories for 3D views (linked docs loaded into 3D)
            bool includeLinkedDocs = !excludeLinkedCategories && view is IRevitView3D;
            var categories = view.GetCategoriesInView(includeLinkedDocs);

            // Non-3D view: exclude non-hideable categories
            if (view.ViewType != RevitViewType.ThreeD)
            {
                // A non-3D view's thumbnail is rendered from the default 3D view, so only
                // categories that view can hide are offered. A category it cannot hide could not
                // be filtered out there.
                var default3dView = document.GetDefault3DView();
                if (default3dView != null)
                {
                    var filtered = new List<IRevitCategory>();
                    foreach (var cat in categories)
                    {
                        if (default3dView.CanCategoryBeHidden(cat.Id))
                            filtered.Add(cat);
                    }
                    // ToDictionary throws ArgumentException if two categories share an id string.
                    // The same holds for the other dictionary-building returns.
                    return filtered.ToDictionary(c => c.Id.ToString(), c => c.Name);
                }
            }
            // 3D view, or no default 3D view: return unfiltered categories
            return categories.ToDictionary(c => c.Id.ToString(), c => c.Name);
        }

        /// <summary>
        /// Gets the list of Revit visibility filters available in the specified view.
        /// </summary>
        /// <param name="viewId">Identifier of the view.</param>
        /// <returns>List of visibility filter names sorted alphabetically.</returns>
        public IEnumerable<IRevitVisibilityFilter> GetRevitVisibilityFilter(string viewId)
        {
            if (document == null)
            {
                return Enumerable.Empty<IRevitVisibilityFilter>();
            }

            var view = GetViewFromId(document, viewId);
            if (view == null)
            {
                return Enumerable.Empty<IRevitVisibilityFilter>();
            }
            return view.GetVisibilityFilters();
        }

        #endregion

        #region Thumbnail Generation

        /// <summary>
        /// Generates the thumbnail for the specified ViewId using a Filter Mode.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        /// <param name="categories">Categories to filter. Used only when using <see cref="ThumbnailFilterMode"/></param>
        /// <param name="visibilityFilters">Identifier of visibility filter. Used only when using <see cref="ThumbnailFilterMode"/></param>
        /// <param name="filter">Filter Mode to be used while generating thumbnail</param>
        /// <param name="elementCount">Number of element exported in the thumbnail.</param>
        /// <param name="isExcludeRevitLinkElements">Flag to indicate to exlude revit links while generating thumbnail</param>
        /// <returns>File Path of the thumbnail generated</returns>
        public string GenerateThumbnail(
            string viewId,
            IEnumerable<string> categories,
            IEnumerable<long> visibilityFilters,
            ThumbnailFilterMode filter,
            bool isExcludeRevitLinkElements,
            out long elementCount)
        {
            var idocument = document;
            var selectedView = GetViewFromId(idocument, viewId);
            elementCount = 0;
            // An id that matches no view returns an empty path with elementCount 0.
            if (selectedView == null) return string.Empty;
            // Exceptions that escape either path are logged here and turned into an empty path.
            try
            {
                if (selectedView.ViewType == RevitViewType.ThreeD)
                {
                    return ProcessThreeDView(selectedView as IRevitView3D, categories, visibilityFilters, filter, isExcludeRevitLinkElements, out elementCount);
                }
                else
                {
                    return ProcessNonThreeDView(selectedView, viewId, categories, visibilityFilters, filter, isExcludeRevitLinkElements, out elementCount);
                }
            }
            catch (Exception ex)
            {
                logger?.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Processes thumbnail generation for 3D views
        /// </summary>
        /// <param name="view3d">The selected 3D view</param>
        /// <param name="categories">Categories to filter</param>
        /// <param name="visibilityFilters">Visibility filters to apply</param>
        /// <param name="filter">Thumbnail filter mode</param>
        /// <param name="isExcludeRevitLinkElements">Whether to exclude Revit link elements</param>
        /// <param name="elementCount">Element count output parameter</param>
        /// <returns>Path to the generated thumbnail file</returns>
        private string ProcessThreeDView(
            IRevitView3D? view3d,
            IEnumerable<string> categories,
            IEnumerable<long> visibilityFilters,
            ThumbnailFilterMode filter,
            bool isExcludeRevitLinkElements,
            out long elementCount)
        {
            elementCount = 0;
            var previouslySelectedElementIds = new List<IRevitElementId>();

            // The export always targets the selected 3D view itself.
            var exportOptions = GetImageExportOptions(new List<IRevitElementId> { view3d.Id });

            // Quick path: no filtering needed
            bool hasFilterWork = filter != ThumbnailFilterMode.None || isExcludeRevitLinkElements;
            // With no filter mode and links kept, the view is exported as is, without any
            // transaction, so the document is not modified on this path.
            if (!hasFilterWork)
            {
                RaiseThumbnailGeneratedEvent(view3d);
                elementCount = view3d.GetNumberOfElements();
                document.ExportImage(exportOptions);
            }
            else
            {
                using (var transactionGroup = revitAPI.Factory.CreateTransactionGroup(document, "Isolate Export Set"))
                {
                    transactionGroup.Start();
                    try
                    {
                        // Isolation transaction — all-or-nothing
                        using (var transaction = revitAPI.Factory.CreateTransaction(document, "Isolate Export Set"))
                        {
                            try
                            {
                                transaction.Start();

                                // Apply visibility filters first
                                if (filter == ThumbnailFilterMode.RevitVisibilityFilter
                                    && visibilityFilters != null
                                    && visibilityFilters.Any())
                                {
                                    // Categories of the matching elements are forced visible and
                                    // existing filters are switched off before the element filter
                                    // is applied. This is the same three-step sequence used for
                                    // every isolation in this class.
                                    var elements = view3d.GetElementsMatchingVisibilityFilters(visibilityFilters, false, out var categoriesToBeVisible);

                                    view3d.MakeSureCategoryIsVisibleInTheView(categoriesToBeVisible);
                                    view3d.DisableFilters();
                                    view3d.ApplyElementFilter(elements);
                                }

                                // Hide links after visibility filters
                                if (isExcludeRevitLinkElements)
                                {
                                    HideRevitLinks(view3d);
                                }

                                // Apply category/selection filters on top
                                if (filter == ThumbnailFilterMode.Category)
                                {
                                    IsolateByCategory(document, view3d, categories, isExcludeRevitLinkElements);
                                }
                                else if (filter == ThumbnailFilterMode.Selection)
                                {
                                    // The current selection is captured so it can be reapplied
                                    // after the rollback.
                                    var currSelection = revitApplication.ActiveUIDocument.Selection.GetElementIds();
                                    previouslySelectedElementIds = currSelection.ToList();

                                    IsolateBySelection(document, view3d, currSelection);
                                }
                                

                                // Commit before exporting so the isolated state is in effect when
                                // the image is rendered. The enclosing group's rollback still
                                // undoes it afterwards.
                                transaction.Commit();

                                // The event fires after the commit and before counting and export,
                                // so subscribers see the view in its isolated state. A handler
                                // that throws lands in the catch below, and the export is skipped.
                                RaiseThumbnailGeneratedEvent(view3d);

                                elementCount = view3d.GetNumberOfElements();

                                document.ExportImage(exportOptions);
                            }
                            catch (Exception ex)
                            {
                                logger?.Error(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex);
                    }
                    finally
                    {
                        // The group is always rolled back, even after a successful commit and
                        // export. Every change made for the thumbnail (hidden categories, created
                        // filter elements, temporary isolation) is discarded, and the document is
                        // left as it was.
                        transactionGroup.RollBack();
                    }
                }
            }

            // The selection is reapplied only after the group rollback, and only in Selection
            // mode, where ids were captured. An empty capture leaves the selection untouched.
            if (previouslySelectedElementIds.Count > 0)
            {
                revitApplication.ActiveUIDocument.Selection.SetElementIds(previouslySelectedElementIds);
            }

            return GetThumbnailFilePath(exportOptions);
        }

        /// <summary>
        /// Processes thumbnail generation for non-3D views
        /// </summary>
        /// <param name="selectedView">The selected non-3D view</param>
        /// <param name="viewId">View ID string</param>
        /// <param name="categories">Categories to filter</param>
        /// <param name="visibilityFilters">Visibility filters to apply</param>
        /// <param name="filter">Thumbnail filter mode</param>
        /// <param name="isExcludeRevitLinkElements">Whether to exclude Revit link elements</param>
        /// <param name="elementCount">Element count output parameter</param>
        /// <returns>Path to the generated thumbnail file</returns>
        private string ProcessNonThreeDView(
            IRevitView selectedView,
            string viewId,
            IEnumerable<string> categories,
            IEnumerable<long> visibilityFilters,
            ThumbnailFilterMode filter,
            bool isExcludeRevitLinkElements,
            out long elementCount)
        {
            var previouslySelectedElementIds = new List<IRevitElementId>();
            elementCount = 0;
            var document = this.document;
            // Every non-3D thumbnail is exported from the default 3D view, isolated to the chosen
            // content; the selected view itself is never exported. Without a default 3D view
            // nothing is exported and the result is empty.
            var default3dView = document.GetDefault3DView();
            if (default3dView == null)
            {
                logger?.Warning("No 3D view available for processing non-3D view thumbnail", "ProcessNonThreeDView");
                return string.Empty;
            }
            var exportOptions = GetImageExportOptions(new List<IRevitElementId> { default3dView.Id });

            if (filter == ThumbnailFilterMode.None)
            {
                // For ThumbnailFilterMode.None, exclude Revit links to match non-3D view behavior
                // Non-3D views don't show Revit links, so 3D thumbnails should exclude them too
                previouslySelectedElementIds = selectedView.GetCurrentSelectedElements(false, out _).ToList();
                // This path opens its own transaction group and rolls it back. The selection read
                // from the source view just above is reapplied at the end.
                ProcessNon3DViewExcludingRevitLinks(document, selectedView, exportOptions, out elementCount);
            }
            else
            {
                // Handle filtered thumbnail generation inside a transaction group
                using (var transactionGroup = revitAPI.Factory.CreateTransactionGroup(document, "Isolate Export"))
                {
                    transactionGroup.Start();
                    try
                    {
                        using (var transaction = revitAPI.Factory.CreateTransaction(document, "Isolate Export Set"))
                        {
                            transaction.Start();

                            bool proceedWithThumbnailGeneration = true;

                            if (filter == ThumbnailFilterMode.Category)
                            {
                                ProcessNon3DViewWithCategoryFiltering(document, categories, selectedView, default3dView);
                            }
                            else if (filter == ThumbnailFilterMode.Selection)
                            {
                                // The returned ids are the current selection, reused at the end to
                                // restore it. An empty list means nothing was selected.
                                previouslySelectedElementIds = ProcessNon3DViewWithElementSelection(default3dView);
                                // If no elements are selected, fallback by using the default 
                                // thumbnail generation code.
                                if (!previouslySelectedElementIds.Any())
                                {
                                    var elementIds = default3dView.GetElementsFromView(true, out var categoriesToBeVisible);

                                    // If the default 3D view yields no elements, the export is
                                    // skipped. GetThumbnailFilePath then finds no PNG and returns
                                    // an empty path.
                                    if (elementIds.Any())
                                    {
                                        default3dView.MakeSureCategoryIsVisibleInTheView(categoriesToBeVisible);
                                        default3dView.DisableFilters();
                                        default3dView.ApplyElementFilter(elementIds);
                                    }
                                    else
                                    {
                                        proceedWithThumbnailGeneration = false;
                                    }
                                }
                            }
                            else if (filter == ThumbnailFilterMode.RevitVisibilityFilter)
                            {
                                ProcessNon3DViewWithVisibilityFiltering(selectedView, default3dView, visibilityFilters);
                            }

                            transaction.Commit();

                            // Additional processing after successful transaction commit
                            if (proceedWithThumbnailGeneration)
                            {
                                RaiseThumbnailGeneratedEvent(default3dView);
                                elementCount = default3dView.GetNumberOfElements();
                                document.ExportImage(exportOptions);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including in the commit, export or event handlers, is only
                        // logged. The group is still rolled back, and the method goes on to look
                        // for the image file.
                        logger?.Error(ex);
                    }
                    finally
                    {
                        transactionGroup.RollBack();
                    }
                }
            }
            if (previouslySelectedElementIds.Count > 0)
            {
                revitApplication.ActiveUIDocument.Selection.SetElementIds(previouslySelectedElementIds);
            }

            return GetThumbnailFilePath(exportOptions);
        }

        /// <summary>
        /// Gets the thumbnail file path from the export options
        /// </summary>
        /// <param name="exportOptions">The image export options containing the file path</param>
        /// <returns>Full path to the thumbnail file, or empty string if not found</returns>
        private string GetThumbnailFilePath(IImageExportOptions exportOptions)
        {
            var folderPath = System.IO.Path.GetDirectoryName(exportOptions.FilePath);
            var fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(exportOptions.FilePath);
            // The exporter may write a file whose name extends the requested base name, so the
            // folder is searched for any PNG starting with that name and the first match is taken.
            // For example, a FilePath of "tmpA1.png" also matches "tmpA1-x.png".
            var fileList = new DirectoryInfo(folderPath!).GetFiles(fileNameWithoutExt + "*.png");
            // No match, including when export was skipped or failed, ends in the logged error and
            // an empty return. Callers read that as no thumbnail.
            var result = fileList.Length != 0 ? fileList[0].FullName : string.Empty;

            // Validate that the file actually exists
            if (string.IsNullOrEmpty(result) || !System.IO.File.Exists(result))
            {
                logger?.Error($"Thumbnail file not found: {result}", "GetThumbnailFilePath");
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Processes non-3D view thumbnail generation with category filtering
        /// </summary>
        /// <param name="iDoc">Revit document</param>
        /// <param name="categories">Categories to filter</param>
        /// <param name="iSourceView">Source non-3D view</param>
        /// <param name="iDefault3dView">Default 3D view for thumbnail generation</param>
        private void ProcessNon3DViewWithCategoryFiltering(
            IRevitDocument iDoc, 
            IEnumerable<string> categories, 
            IRevitView iSourceView, 
            IRevitView iDefault3dView)
        {
            var selectedCategories = iSourceView.GetSelectedCategoriesFromView(categories, false);

            // With no usable categories, the method returns before touching the 3D view, so the
            // default 3D view is exported unfiltered.
            if (!selectedCategories.Any())
            {
                logger?.Warning("No valid categories found for filtering in non-3D view", "ProcessNon3DViewWithCategoryFiltering");
                return;
            }

            var elementIds = iSourceView.GetElementsFromViewByCategories(selectedCategories, true, out var categoriesToBeVisible);

            iDefault3dView.MakeSureCategoryIsVisibleInTheView(categoriesToBeVisible);
            iDefault3dView.DisableFilters();
            iDefault3dView.ApplyElementFilter(elementIds);
        }

        /// <summary>
        /// Processes non-3D view thumbnail generation with element selection filtering
        /// </summary>
        /// <param name="iDefault3dView">Default 3D view for thumbnail generation</param>
        /// <returns>List of previously selected element IDs</returns>
        private List<IRevitElementId> ProcessNon3DViewWithElementSelection(IRevitView iDefault3dView)
        {
            var previouslySelectedElementIds = iDefault3dView.GetCurrentSelectedElements(true, out var categoriesToBeVisible);

            // Returning an empty list leaves the 3D view untouched and lets the caller fall back
            // to all elements.
            if (!previouslySelectedElementIds.Any())
            {
                logger?.Warning("No elements selected for filtering in non-3D view", "ProcessNon3DViewWithElementSelection");
                return new List<IRevitElementId>();
            }

            iDefault3dView.MakeSureCategoryIsVisibleInTheView(categoriesToBeVisible);
            iDefault3dView.DisableFilters();
            iDefault3dView.ApplyElementFilter(previouslySelectedElementIds);

            return previouslySelectedElementIds;
        }

        /// <summary>
        /// Processes non-3D view thumbnail generation with visibility filter filtering
        /// </summary>
        /// <param name="sourceView">Source non-3D view</param>
        /// <param name="default3dView">Default 3D view for thumbnail generation</param>
        /// <param name="visibilityFilters">Visibility filters to apply</param>
        private void ProcessNon3DViewWithVisibilityFiltering(
            IRevitView sourceView, 
            IRevitView default3dView, 
            IEnumerable<long> visibilityFilters)
        {
            var elementIds = visibilityFilters != null && visibilityFilters.Any()
                ? sourceView.GetElementsMatchingVisibilityFilters(visibilityFilters, true, out var categoriesToBeVisible)
                : sourceView.GetElementsFromView(true, out categoriesToBeVisible);

            // Selected filters that match nothing still lead to an element filter over an empty
            // set. Without any selected filters, every element of the source view is used.
            if (visibilityFilters != null && visibilityFilters.Any() && !elementIds.Any())
            {
                logger?.Warning("No elements matched the selected visibility filters on the non-3D view; isolating to empty set", "ProcessNon3DViewWithVisibilityFiltering");
            }

            default3dView.MakeSureCategoryIsVisibleInTheView(categoriesToBeVisible);
            default3dView.DisableFilters();
            default3dView.ApplyElementFilter(elementIds);
        }

        /// <summary>
        /// Checks if Linked Document is Loaded
        /// </summary>
        /// <returns></returns>
        public bool IsLinkedDocumentLoaded()
        {
            return document?.IsLinkedDocumentLoaded() ?? false;
        }

        /// <summary>
        /// Processes thumbnail generation for non-3D views excluding Revit links
        /// </summary>
        /// <param name="iDoc">The Revit document</param>
        /// <param name="sourceView">The source view</param>
        /// <param name="exportOptions">Image export options</param>
        /// <param name="elementCount">Element count output parameter</param>
        internal void ProcessNon3DViewExcludingRevitLinks(
            IRevitDocument iDoc, 
            IRevitView sourceView, 
            IImageExportOptions exportOptions, 
            out long elementCount)
        {
            elementCount = 0;
            
            // Get the 3D view for thumbnail export
            var default3DView = document.GetDefault3DView();
            if (default3DView == null)
            {
                return; // Cannot export a thumbnail without a 3D view
            }
            var view3D = default3DView;

            // The export views are reset to this view, replacing whatever the options held.
            exportOptions.SetViewsAndSheets(new List<IRevitElementId> { view3D.Id });

            using (var transactionGroup = revitAPI.Factory.CreateTransactionGroup(document, "Process Non-3D View Excluding Revit Links"))
            {
                transactionGroup.Start();
                try
                {
                    using (var transaction = revitAPI.Factory.CreateTransaction(document, "Apply View Filtering"))
                    {
                        transaction.Start();

                        var elementsToApplyFilter = sourceView.GetElementsFromView(true, out var categoriesToBeVisible);
                        view3D.MakeSureCategoryIsVisibleInTheView(categoriesToBeVisible);
                        view3D.DisableFilters();
                        view3D.ApplyElementFilter(elementsToApplyFilter);

                        transaction.Commit();

                        RaiseThumbnailGeneratedEvent(view3D);
                        elementCount = view3D.GetNumberOfElements();
                        // Export runs after the commit but before the finally rollback, so the
                        // image reflects the filtered view while the document is restored
                        // afterward.
                        document.ExportImage(exportOptions);
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. elementCount stays 0 if the failure came before
                    // counting.
                    logger?.Error($"Error processing non-3D view excluding Revit links: {ex.Message}", "ProcessNon3DViewExcludingRevitLinks");
                }
                finally
                {
                    transactionGroup.RollBack();
                }
            }
        }

        /// <summary>
        /// Hide Revit link categories from the view
        /// </summary>
        /// <param name="view3d">The 3D view to modify</param>
        private void HideRevitLinks(IRevitView3D view3d)
        {
            // For the active view, the link category is hidden only temporarily; any other view
            // gets a new filter element on the link category, set invisible. Either change happens
            // inside the caller's transaction and is undone by its group rollback.
            if (document.ActiveView.Id.Value == view3d.Id.Value)
            {
                view3d.HideCategoryTemporary(revitAPI.Factory.CreateElementId(RevitBuiltInCategory.OST_RvtLinks));
                return;
            }

            var filterCategoryIds = new List<IRevitElementId>
            {
                revitAPI.Factory.CreateElementId(RevitBuiltInCategory.OST_RvtLinks)
            };
            var filterName = GenerateRandomString();
            var linkVisibilityFilter = RevitParameterFilterElement.Create(document, filterName, filterCategoryIds);
            view3d.SetFilterVisibility(linkVisibilityFilter.Id, false);
        }

        /// <summary>
        /// Isolates the current 3D view to exclude Revit link elements using RevitParameterFilterElement
        /// </summary>
        /// <param name="document">The Revit document</param>
        /// <param name="view3d">The 3D view to modify</param>
        /// <param name="exportOptions">Image export options</param>
        /// <param name="elementCount">Element count output parameter</param>
        internal void IsolateViewFromRevitLinkElements(
            IRevitDocument document, 
            IRevitView3D view3d, 
            IImageExportOptions exportOptions, 
            out long elementCount)
        {
            elementCount = 0;
            
            // Null arguments return with elementCount 0 and no export.
            if (document == null || view3d == null) return;

            using (var transactionGroup = revitAPI.Factory.CreateTransactionGroup(document, "Isolate Export"))
            {
                transactionGroup.Start();
                try
                {
                    using (var transaction = revitAPI.Factory.CreateTransaction(document, "Isolate Export Set"))
                    {
                        transaction.Start();

                        if (document.ActiveView.Id.Value == view3d.Id.Value)
                        {
                            // For active views, hide the link category temporarily
                            view3d.HideCategoryTemporary(
                                revitAPI.Factory.CreateElementId(RevitBuiltInCategory.OST_RvtLinks)
                            );
                        }
                        else
                        {
                            // For non-active views, always use filter-based approach
                            var filterCategoryIds = new List<IRevitElementId>
                            {
                                revitAPI.Factory.CreateElementId(RevitBuiltInCategory.OST_RvtLinks)
                            };
                            var filterName = GenerateRandomString();
                            var linkVisibilityFilter = RevitParameterFilterElement.Create(document, filterName, filterCategoryIds);
                            view3d.SetFilterVisibility(linkVisibilityFilter.Id, false);
                        }
                        
                        transaction.Commit();
                    }
                    
                    // The export runs after the transaction commits but still inside the group, so
                    // the rollback in finally removes the link hiding afterward.
                    elementCount = view3d.GetNumberOfElements();
                    document.ExportImage(exportOptions);
                }
                catch (Exception ex)
                {
                    logger?.Error(ex);
                }
                finally
                {
                    transactionGroup.RollBack();
                }
            }
        }

        /// <summary>
        /// Isolates the current 3D view to show only elements from selected categories
        /// </summary>
        /// <param name="document">The Revit document</param>
        /// <param name="view3d">The 3D view to modify</param>
        /// <param name="categories">Collection of category IDs to include</param>
        private void IsolateByCategory(
            IRevitDocument document, 
            IRevitView view3d, 
            IEnumerable<string> categories,
            bool excludeLinkedCategories = false)
        {
            // With no categories given, nothing is isolated and the whole view is exported.
            if (document == null || view3d == null || categories == null || !categories.Any())
                return;

            // view3d may be IRevitView (from ActiveGraphicalView) — pass the include flag
            bool includeLinkedDocs = !excludeLinkedCategories && view3d is IRevitView3D;
            var allCategories = view3d.GetCategoriesInView(includeLinkedDocs);

            // Separate categories to keep visible vs categories to hide
            var categoriesToKeep = allCategories.Where(c => categories.Contains(c.Id.ToString()));
            // All unselected categories go into one new filter element that is set invisible, so
            // only the selected ones remain shown.
            var categoriesToHide = allCategories
                .Except(categoriesToKeep)
                .Select(c => c.Id);

            // Hide the unselected categories
            var filterName = GenerateRandomString();
            var categoryFilter = RevitParameterFilterElement.Create(document, filterName, categoriesToHide.ToList());
            view3d.SetFilterVisibility(categoryFilter.Id, false);
        }

        /// <summary>
        /// Isolates the current 3D view to show only selected elements
        /// </summary>
        /// <param name="document">The Revit document</param>
        /// <param name="view3d">The 3D view to modify</param>
        /// <param name="selection">Collection of selected element IDs to isolate</param>
        private void IsolateBySelection(
            IRevitDocument document, 
            IRevitView view3d, 
            IEnumerable<IRevitElementId> selection)
        {
            if (document == null || view3d == null || selection == null || !selection.Any())
                return;

            var selectedIds = selection.ToList();

            try
            {
                // Get active view ID for GetElementsLinkedToSuperComponent
                var graphicView = document.GetActiveGraphicalView();
                var viewIdForElementQuery = graphicView.Id;
                
                // Get elements linked to super components (RevitLink instances loaded as superComponent)
                var linkedElements = selectedIds.GetElementsLinkedToSuperComponent(document, viewIdForElementQuery);
                
                // Add linked elements to the selection
                foreach (var linkedElement in linkedElements)
                {
                    // A linked element is added only when its id value is not already present, so
                    // the list holds no duplicates.
                    if (!selectedIds.Any(element => element.Value == linkedElement.Value))
                    {
                        selectedIds.Add(linkedElement);
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.Error(ex);
            }

            // Isolate only the selected elements, not all link categories
            if (view3d.ViewType == RevitViewType.ThreeD)
            {
                view3d.IsolateElementsTemporary(selectedIds);
            }
        }

        private string GenerateRandomString()
        {
            // A fresh name per call keeps each created filter element from clashing with an
            // existing filter name. The 16 GUID bytes encode to 24 Base64 characters ending in
            // "==". Removing "=" leaves 22 characters, fewer when "+" occurs, while "/" is kept.
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("=", String.Empty).Replace("+", String.Empty);
        }

        private IRevitView? GetViewFromId(IRevitDocument idocument, string view3dId)
        {
            // Ids are compared as the string of Id.Value. The first match wins, and null means no
            // view has that id.
            return idocument.GetAllViews().FirstOrDefault(n => n.Id.Value.ToString() == view3dId);
        }

        /// <summary>
        /// Get Export options
        /// </summary>
        /// <param name="views">List of revit views object</param>
        /// <returns>Revit exportOptions object</returns>
        private static IImageExportOptions GetImageExportOptions(IList<IRevitElementId> views)
        {
            string tempPath = System.IO.Path.GetTempPath();
            // GetTempFileName creates a unique zero-byte .tmp file. Only its base name is reused,
            // with a .png extension, so each export targets a fresh name in the temp folder.
            string fileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetTempFileName());
            string imageFileName = System.IO.Path.Combine(tempPath, fileName + ".png");

            // With FitToPage zoom and a horizontal fit direction, PixelSize 1024 sets the image
            // width to 1024 pixels. Shaded, hidden-line and wireframe views all export as PNG at
            // 150 DPI.
            var options = new RevitImageExportOptions
            {
                ExportRange = ImageExportRange.SetOfViews,
                FilePath = imageFileName,
                HLRandWFViewsFileType = ImageFileType.PNG,
                ImageResolution = ImageResolution.DPI_150,
                FitDirection = FitDirectionType.Horizontal,
                PixelSize = 1024,
                ShadowViewsFileType = ImageFileType.PNG,
                ZoomType = ZoomFitType.FitToPage,
            };
            options.SetViewsAndSheets(views);
            return options;
        }

        /// <summary>
        /// Raise <see cref="ThumbnailGeneratedEventHandler"/>
        /// </summary>
        /// <param name="revitView">RevitView3D object</param>
        private void RaiseThumbnailGeneratedEvent(IRevitView revitView)
        {
            OnThumbnailGenerated?.Invoke(revitView!);
        }

        #endregion
    }
}
