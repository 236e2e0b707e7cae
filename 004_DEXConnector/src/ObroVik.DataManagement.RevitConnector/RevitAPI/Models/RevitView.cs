/*
 * Wraps a native Revit view so callers can hide, isolate and filter what it shows and collect the
 * elements and categories it displays, all through the connector's own id, category and filter
 * types. Every member reads or changes the single wrapped view and its owning document; ids are
 * converted to native ElementIds on the way in and wrapped again on the way out. Some pairs of
 * methods hand state to each other. ApplyTemporaryFilters returns a snapshot that
 * RestoreOriginalFilters puts back, DisableFilters returns the filters it made visible for
 * EnableFilters to hide again, and MakeSureCategoryIsVisibleInTheView returns the categories it
 * unhid for ResetCategoryVisibilityInView.
 */
using Autodesk.Revit.UI;
using BaseRevitConnector.RevitAPI.Interfaces;
using BaseRevitConnector.RevitAPI.Models;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitConnector.RevitAPI.Models
{

    internal class RevitView : RevitElement, IRevitView
    {
        /// <summary>
        /// The native view every member reads or changes; it is set once in the constructor.
        /// </summary>
        private readonly Autodesk.Revit.DB.View _view;
        /// <summary>
        /// Built once in the constructor around the view's owning document, so each read of
        /// Document returns the same wrapper instance.
        /// </summary>
        private IRevitDocument _document;

        public RevitView(Autodesk.Revit.DB.View view) : base(view)
        {
            _view = view;
            _document = new RevitDocument(_view.Document);
        }

        /// <summary>
        /// Get the view type of a view
        /// </summary>
        public RevitViewType ViewType
        {

            get
            {
                // Converts by enum member name rather than by numeric value. Enum.Parse throws
                // ArgumentException when the native view type name has no member of the same name
                // in RevitViewType.
                return (RevitViewType)System.Enum.Parse(typeof(RevitViewType), _view.ViewType.ToString());
            }
        }

        /// <summary>
        /// Check if a view is a template view
        /// </summary>
        public bool IsTemplate
        {
            get
            {
                return _view.IsTemplate;
            }
        }

        /// <summary>
        /// Get document that the view belongs
        /// </summary>
        public IRevitDocument Document
        {
            get
            {
                return _document;
            }
        }

        /// <summary>
        /// Hide a category temporary in the view.
        /// </summary>
        /// <param name="categoryId">Category to hide</param>
        public void HideCategoryTemporary(IRevitElementId categoryId)
        {
            // Revit's temporary hide only lasts until DisableTemporaryViewMode ends the temporary
            // hide/isolate mode, so the view's saved visibility settings stay unchanged.
            var catId = categoryId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
            _view.HideCategoryTemporary(catId);
        }

        /// <summary>
        /// Isolate a list of categories temporary in the view.
        /// </summary>
        /// <param name="categoryIds">Category/Categories to isolate</param>
        public void IsolateCategoriesTemporary(IList<IRevitElementId> categoryIds)
        {
            // Each wrapped id is converted to its native ElementId first, because the native
            // isolate call takes only native ids.
            var nativeCategories = new List<Autodesk.Revit.DB.ElementId>();
            foreach (var categoryId in categoryIds)
            {
                nativeCategories.Add(categoryId.GetNativeElement<Autodesk.Revit.DB.ElementId>());
            }
            _view.IsolateCategoriesTemporary(nativeCategories);
        }

        /// <summary>
        /// Isolate a list of element temporary in the view.
        /// </summary>
        /// <param name="elementIds">Element/Elements to isolate</param>
        public void IsolateElementsTemporary(ICollection<IRevitElementId> elementIds)
        {
            // Each wrapped id is converted to a native ElementId before the view isolates the
            // whole list in a single call.
            var nativeElement = new List<Autodesk.Revit.DB.ElementId>();
            foreach (var categoryId in elementIds)
            {
                nativeElement.Add(categoryId.GetNativeElement<Autodesk.Revit.DB.ElementId>());
            }
            _view.IsolateElementsTemporary(nativeElement);
        }

        /// <summary>
        /// Change visibility setting of a filter for a particular view.
        /// </summary>
        /// <param name="filterId">Filter to change visibility</param>
        /// <param name="visible">Visibility boolean</param>
        public void SetFilterVisibility(IRevitElementId filterId, bool visible)
        {
            // Visibility here is the filter's hide/show switch on this view, not its enabled
            // state. ApplyTemporaryFilters and RestoreOriginalFilters work with the enabled state
            // instead.
            var nativeFilter = filterId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
            _view.SetFilterVisibility(nativeFilter, visible);
        }

        /// <summary>
        /// Remove the filter from the view
        /// </summary>
        /// <param name="filterId">Filter to remove</param>
        public void RemoveFilter(IRevitElementId filterId)
        {
            // Removes the filter only from this view; the filter element itself stays in the
            // document.
            var nativeFilter = filterId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
            _view.RemoveFilter(nativeFilter);
        }

        /// <summary>
        /// Disable the temporary view mode, if a temporary view mode is applied in the current view.
        /// </summary>
        /// <param name="mode">View mode</param>
        public void DisableTemporaryViewMode(RevitTemporaryViewMode mode)
        {
            // Throws ArgumentException before the view is touched if the mode has no native
            // mapping.
            Autodesk.Revit.DB.TemporaryViewMode nativeMode = MapToNativeTemporaryViewMode(mode);
            _view.DisableTemporaryViewMode(nativeMode);
        }

        /// <summary>
        /// Convert the RevitTemporaryViewMode into the Autodesk Revit API TemporaryViewMode
        /// </summary>
        /// <param name="mode">The RevitTemporaryViewMode enumeration</param>
        /// <returns>The Autodesk TemporaryViewMode</returns>
        private static Autodesk.Revit.DB.TemporaryViewMode MapToNativeTemporaryViewMode(RevitTemporaryViewMode mode)
        {
            // TemporaryHideIsolate is the only mode with a native mapping; any other value falls
            // through to the exception below.
            if (mode == RevitTemporaryViewMode.TemporaryHideIsolate)
            {
                return Autodesk.Revit.DB.TemporaryViewMode.TemporaryHideIsolate;
            }
            throw new ArgumentException($"Unsupported temporary view mode: {mode}");
        }

        /// <summary>
        /// Get the native Element
        /// </summary>
        /// <typeparam name="T">Type element to be returned</typeparam>
        /// <returns>The element</returns>
        public override T GetNativeElement<T>()
        {
            // Casting through object lets the generic T be checked at run time; a T that View
            // cannot be cast to throws InvalidCastException.
            return (T)(object)_view;
        }

        #region Apply and Disable view filters to isolate elements with a specific Category

        /// <summary>
        ///  Create a selection filter with the elements of the view that should not be shown and hide it in the view
        /// </summary>
        /// <param name="elementsToShow">Element that should be visible in the view</param>
        public IRevitElementId ApplyElementFilter(List<IRevitElementId> elementsToShow)
        {
            // Sentinel returned when every element in the view is already in elementsToShow, so no
            // filter is created. Callers can compare against -1 to tell that nothing was hidden.
            IRevitElementId elementFilterId = new RevitElementId(-1L);
            var currentView = _view;
            var document = _view.Document;
            // Includes only non-type elements that have a category, so elements without a category
            // are never put into the hide filter.
            var elementsInViewNativeId = GetElementsFromView(document, currentView);
            var elementsToShowNativeIds = elementsToShow.Select(e => e.GetNativeElement<Autodesk.Revit.DB.ElementId>()).ToList();
            // Except relies on ElementId value equality and drops duplicates. For example, view
            // elements {10, 11, 12} with elementsToShow {11} gives {10, 12} to hide.
            var elementsToHideIds = elementsInViewNativeId
                .Except(elementsToShowNativeIds)
                .ToList();

            if (elementsToHideIds.Any())
            {
                // Selection filter names must be unique in the document, so a fresh random name is
                // used each time. Creating the filter and changing its visibility modify the
                // document, which Revit only allows inside an open transaction.
                var filterName = GenerateRandomString();
                var selectionFilter = Autodesk.Revit.DB.SelectionFilterElement.Create(document, filterName);
                selectionFilter.SetElementIds(elementsToHideIds);
                // Hiding the filter on this view is what removes the listed elements from display;
                // the filter is not enabled or disabled here.
                currentView.SetFilterVisibility(selectionFilter.Id, false);
                elementFilterId = new RevitElementId(selectionFilter.Id);
            }

            return elementFilterId;
        }

        private string GenerateRandomString()
        {
            // A GUID's 16 bytes encode to 24 Base64 characters ending in "==". Removing "=" and
            // "+" leaves at most 22 characters, for example 21 when one "+" occurs.
            return Convert.ToBase64String(Guid.NewGuid()
                .ToByteArray()
                )
                .Replace("=", string.Empty)
                .Replace("+", string.Empty);
        }

        private List<Autodesk.Revit.DB.ElementId> GetElementsFromView(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.View view)
        {
            // Collects every non-type element visible in the view that has a category and returns
            // only their ids. This is the set ApplyElementFilter subtracts from.
            return new Autodesk.Revit.DB.FilteredElementCollector(document, view.Id)
                    .WhereElementIsNotElementType()
                    .Where(ele => ele.Category != null)
                    .ToList()
                    .Select(e => e.Id)
                    .ToList();

        }

        public List<IRevitElementId> GetElementsFromView(bool excludeLinkedElements, out List<IRevitElementId> elementsCategory)
        {
            // The out list is assigned first so the caller always receives a list, even if the
            // collector throws.
            elementsCategory = new List<IRevitElementId>();
            var elementsToHideElements = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id)
                .WhereElementIsNotElementType()
                .Where(ele => ele.Category != null)
                .ToList();
            if (excludeLinkedElements)
            {
                // Link instances are dropped before categories are gathered, so their category is
                // left out of elementsCategory too.
                elementsToHideElements = elementsToHideElements.Where(ele => ele is not Autodesk.Revit.DB.RevitLinkInstance).ToList();
            }
            // One entry per distinct category. Grouping on the RevitElementId itself depends on
            // how that type compares for equality.
            elementsCategory = elementsToHideElements
                .Where(ele => ele.Category != null)
                .Select(ele => new RevitElementId(ele.Category.Id))
                .GroupBy(cat => cat, (cat) => cat)
                .Select(g => g.First())
                .Cast<IRevitElementId>()
                .ToList();
            return elementsToHideElements.Select(e => (IRevitElementId)new RevitElementId(e.Id)).ToList();
        }

        /// <summary>
        /// Disable Visibility filters on view
        /// </summary>
        public List<IRevitElementId> DisableFilters()
        {
            // Despite the name, this turns hidden filters back to visible. It records only those
            // it changed, so EnableFilters can hide exactly those again later.
            var disabledFilters = new List<IRevitElementId>();
            var viewfilters = _view.GetFilters();
            foreach (var viewfilter in viewfilters)
            {
                if (!_view.GetFilterVisibility(viewfilter))
                {
                    _view.SetFilterVisibility(viewfilter, true);
                    disabledFilters.Add(new RevitElementId(viewfilter));
                }
            }
            return disabledFilters;
        }

        /// <summary>
        /// Enable or disable visibility filters in bulk by their Revit ElementId values.
        /// </summary>
        /// <param name="revitVisibilityFilters">Revit ElementId values identifying the filters to update.</param>
        /// <returns>Dictionary mapping each original filter identifier to its prior enabled state.</returns>
        public Dictionary<IRevitElementId, bool> ApplyTemporaryFilters(IEnumerable<long> revitVisibilityFilters)
        {
            var viewFilterIds = _view.GetFilters();
            var filteredStatus = new Dictionary<IRevitElementId, bool>();

            // With no requested filters the view is left untouched and the empty snapshot is
            // returned, so RestoreOriginalFilters then changes nothing.
            if (!revitVisibilityFilters.Any())
            {
                return filteredStatus;
            }

            // Snapshots the enabled state of every filter on the view and disables the enabled
            // ones. Afterwards only the requested filters below are active. For example, with
            // filters A (on) and B (off) and request {B}, the snapshot is {A: true, B: false}, A
            // is turned off and B is turned on.
            foreach (var existingFilter in viewFilterIds)
            {
                var currentStatus = _view.GetIsFilterEnabled(existingFilter);
                filteredStatus[new RevitElementId(existingFilter)] = currentStatus;
                if (currentStatus)
                {
                    _view.SetIsFilterEnabled(existingFilter, false);
                }
            }

            // Comparing raw id values lets the long inputs be checked without building an
            // ElementId for each one.
            var existingFilterIds = new HashSet<long>(viewFilterIds.Select(f => f.Value));

            foreach (long revitId in revitVisibilityFilters)
            {
                if (existingFilterIds.Contains(revitId))
                {
                    var id = new Autodesk.Revit.DB.ElementId(revitId);
                    _view.SetIsFilterEnabled(id, true);
                }
                else
                {
                    // Unknown ids are logged and skipped rather than thrown, so one stale id does
                    // not stop the other filters from being enabled.
                    PluginEntry.Logger?.Warning(
                        $"Visibility filter with ID {revitId} does not exist on view '{_view.Name}' and was skipped",
                        nameof(ApplyTemporaryFilters));
                }
            }

            return filteredStatus;
        }

        /// <summary>
        /// Gets elements from the Revit view that match any of the specified visibility filters.
        /// </summary>
        /// <param name="revitVisibilityFilters">Revit visibility filters, identified by their Revit ElementId values.</param>
        /// <param name="excludeLinkedElements">Whether linked elements should be excluded.</param>
        /// <param name="elementsCategory">Distinct categories derived from the collected elements.</param>
        /// <returns>List of elements that satisfy any of the visibility filters.</returns>
        public List<IRevitElementId> GetElementsMatchingVisibilityFilters(
            IEnumerable<long> revitVisibilityFilters,
            bool excludeLinkedElements,
            out List<IRevitElementId> elementsCategory)
        {
            // The out list is assigned before the null check so callers get an empty list, not
            // null, on every return path.
            elementsCategory = new List<IRevitElementId>();
            // Keyed by element id value, so an element matched by several filters is stored once.
            // For example, filter A selecting {5, 6} and filter B matching {6, 7} yield 5, 6 and 7
            // once each.
            var resultElements = new Dictionary<long, Autodesk.Revit.DB.Element>();

            if (revitVisibilityFilters == null)
            {
                return new List<IRevitElementId>();
            }

            var existingFilterIds = new HashSet<long>(_view.GetFilters().Select(f => f.Value));

            foreach (long revitId in revitVisibilityFilters)
            {
                if (!existingFilterIds.Contains(revitId))
                {
                    PluginEntry.Logger?.Warning(
                        $"Visibility filter with ID {revitId} does not exist on view '{_view.Name}' and was skipped",
                        nameof(GetElementsMatchingVisibilityFilters));
                    continue;
                }

                var filterId = new Autodesk.Revit.DB.ElementId(revitId);

                // Filters that are disabled on this view are ignored; ApplyTemporaryFilters
                // controls which ones are enabled.
                if (!_view.GetIsFilterEnabled(filterId))
                {
                    continue;
                }

                if (_view.Document.GetElement(filterId) is not Autodesk.Revit.DB.FilterElement filterElement)
                {
                    continue;
                }

                // Selection filters list explicit element ids, so they are handled by id lookup
                // instead of by category and rule as parameter filters are.
                if (filterElement is Autodesk.Revit.DB.SelectionFilterElement selectionFilter)
                {
                    var selectionIds = selectionFilter.GetElementIds();

                    if (selectionIds != null && selectionIds.Count > 0)
                    {
                        // Set of ids of every non-type element visible in this view. It is rebuilt
                        // for each selection filter and used to drop selected elements that are
                        // not visible here.
                        var elementIdSet = new HashSet<long>(
                            new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id)
                                .WhereElementIsNotElementType()
                                .ToElementIds()
                                .Select(id => id.Value));

                        foreach (var selectedId in selectionIds)
                        {
                            if (!elementIdSet.Contains(selectedId.Value))
                            {
                                continue;
                            }

                            var selectedElement = _view.Document.GetElement(selectedId);
                            if (selectedElement == null || selectedElement.Category == null)
                            {
                                continue;
                            }

                            if (excludeLinkedElements && selectedElement is Autodesk.Revit.DB.RevitLinkInstance)
                            {
                                continue;
                            }

                            resultElements[selectedId.Value] = selectedElement;
                        }
                    }
                    // Skips the parameter-filter path below, which does not apply to selection
                    // filters.
                    continue;
                }

                ICollection<Autodesk.Revit.DB.ElementId> categoryIds = null;
                Autodesk.Revit.DB.ElementFilter elementFilter = null;

                // Only ParameterFilterElement gives categories and rules; any other FilterElement
                // type is logged and skipped.
                switch (filterElement)
                {
                    case Autodesk.Revit.DB.ParameterFilterElement parameterFilter:
                        categoryIds = parameterFilter.GetCategories();
                        elementFilter = parameterFilter.GetElementFilter();
                        break;
                    default:
                        PluginEntry.Logger?.Warning(
                            $"Visibility filter '{filterElement.Name}' is of an unsupported type and was skipped",
                            nameof(GetElementsMatchingVisibilityFilters));
                        continue;
                }

                // A parameter filter without categories is skipped rather than treated as matching
                // every category.
                if (categoryIds == null || categoryIds.Count == 0)
                {
                    PluginEntry.Logger?.Warning(
                        $"Visibility filter '{filterElement.Name}' has no categories defined and was skipped",
                        nameof(GetElementsMatchingVisibilityFilters));
                    continue;
                }

                // The collector is limited to the view and to the filter's categories first; the
                // rule filter, when there is one, narrows the result further.
                var collector = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id)
                    .WhereElementIsNotElementType()
                    .WherePasses(new Autodesk.Revit.DB.ElementMulticategoryFilter(categoryIds));

                if (elementFilter != null)
                {
                    collector = collector.WherePasses(elementFilter);
                }

                foreach (var element in collector)
                {
                    if (element is null || element.Category is null)
                    {
                        continue;
                    }

                    if (excludeLinkedElements && element is Autodesk.Revit.DB.RevitLinkInstance)
                    {
                        continue;
                    }

                    resultElements[element.Id.Value] = element;
                }
            }

            // Categories are deduplicated by id value, so each category of the matched elements
            // appears once.
            elementsCategory = resultElements.Values
                .Where(e => e.Category != null)
                .Select(e => new RevitElementId(e.Category.Id))
                .GroupBy(c => c.Value)
                .Select(g => (IRevitElementId)g.First())
                .ToList();

            // Each stored id value is wrapped back into an ElementId; the order follows the
            // dictionary's enumeration.
            return resultElements.Keys
                .Select(id => (IRevitElementId)new RevitElementId(new Autodesk.Revit.DB.ElementId(id)))
                .ToList();
        }

        /// <summary>
        /// Restore visibility filters for the corresponding saved state
        /// </summary>
        public void RestoreOriginalFilters(Dictionary<IRevitElementId, bool> olderStatus)
        {
            // Every filter on the view is disabled first, and then each saved filter gets its
            // recorded state back. A filter that was added after the snapshot therefore ends up
            // disabled.
            var viewfilters = _view.GetFilters();
            foreach (var viewfilter in viewfilters)
            {
                if (_view.GetIsFilterEnabled(viewfilter))
                {
                    _view.SetIsFilterEnabled(viewfilter, false);
                }
            }
            foreach (var filter in olderStatus)
            {
                // Each key is converted back to a native ElementId; a saved filter that has since
                // been removed from the view is still passed to the native call.
                _view.SetIsFilterEnabled(filter.Key.GetNativeElement<Autodesk.Revit.DB.ElementId>(), filter.Value);
            }
        }

        /// <summary>
        /// Hide the existing view filters on the current view
        /// </summary>
        /// <param name="filterElements">Filters to hide</param>
        public void EnableFilters(List<IRevitElementId> filterElements)
        {
            // Hides each listed filter on the view, which reverses DisableFilters when given the
            // list it returned. Filters that are already hidden are not set again.
            foreach (var filterElement in filterElements)
            {
                var nativeFilter = filterElement.GetNativeElement<Autodesk.Revit.DB.ElementId>();
                if (_view.GetFilterVisibility(nativeFilter))
                {
                    _view.SetFilterVisibility(nativeFilter, false);
                }
            }
        }

        #endregion

        #region Apply and Disable view properties to isolate elements with a specific Category

        /// <summary>
        /// Unhides each requested category that is hidden in the view and returns only the ones it
        /// changed, so ResetCategoryVisibilityInView can hide exactly those again.
        /// </summary>
        public List<IRevitElementId> MakeSureCategoryIsVisibleInTheView(List<IRevitElementId> revitCategories)
        {
            var hiddenCategoryList = new List<IRevitElementId>();
            foreach (var revitCategory in revitCategories)
            {
                var categoryId = revitCategory.GetNativeElement<Autodesk.Revit.DB.ElementId>();
                //BuiltInCategory is useful to get the categories from the view then we must cast the categoryId var to that type
                var builtInCategory = (Autodesk.Revit.DB.BuiltInCategory)categoryId.Value;
                // Looks the category up in the document's category settings; ids that match no
                // category return null and are skipped.
                var revitCategoryInView = _view.Document.Settings.Categories.get_Item(builtInCategory);
                if (revitCategoryInView is not null)
                {
                    // Because && binds tighter than ||, this passes any model category plus
                    // annotation categories only when the category is Levels.
                    if ((revitCategoryInView.CategoryType == Autodesk.Revit.DB.CategoryType.Model ||
                         revitCategoryInView.CategoryType == Autodesk.Revit.DB.CategoryType.Annotation &&
                         (Autodesk.Revit.DB.BuiltInCategory)revitCategoryInView.BuiltInCategory is Autodesk.Revit.DB.BuiltInCategory.OST_Levels))
                    {
                        //Get if the category is hidden in the view
                        var isHidden = _view.GetCategoryHidden(categoryId);
                        if (isHidden)
                        {
                            _view.SetCategoryHidden(categoryId, false);
                            //Just store the category to avoid adding it multiple times
                            if (hiddenCategoryList.All(n => n != revitCategory))
                            {
                                hiddenCategoryList.Add(revitCategory);
                            }
                        }
                    }
                }
            }
            return hiddenCategoryList;
        }

        /// <summary>
        /// Hides every category given without checking its current state. It is meant to receive
        /// the list that MakeSureCategoryIsVisibleInTheView returned.
        /// </summary>
        public void ResetCategoryVisibilityInView(List<IRevitElementId> revitCategories)
        {
            foreach (var revitCategory in revitCategories)
            {
                var categoryId = revitCategory.GetNativeElement<Autodesk.Revit.DB.ElementId>();
                _view.SetCategoryHidden(categoryId, true);
            }
        }

        public IEnumerable<IRevitCategory> GetCategoriesInView(bool includeLinkedCategories)
        {
            // Any exception is logged, and the method then returns an empty sequence instead of
            // throwing.
            try
            {
                var linkedCategories = new List<Autodesk.Revit.DB.Category>();

                if (includeLinkedCategories)
                {
                    linkedCategories = GetVisibleCategoriesFromLinks();
                }

                // Host categories are added before linked ones, so when the same category id
                // appears in both, the host document's Category object is kept.
                var hostCategories = GetVisibleCategoriesFromHost();

                var combinedCategories = new HashSet<Autodesk.Revit.DB.ElementId>();
                var result = new List<Autodesk.Revit.DB.Category>(hostCategories.Count + linkedCategories.Count);

                foreach (var category in hostCategories)
                {
                    if (category != null && combinedCategories.Add(category.Id))
                    {
                        result.Add(category);
                    }
                }

                foreach (var category in linkedCategories)
                {
                    if (category != null && combinedCategories.Add(category.Id))
                    {
                        result.Add(category);
                    }
                }

                // The result is sorted by category name so the order does not depend on collection
                // order.
                return result.OrderBy(c => c.Name)
                            .Select(c => (IRevitCategory)new RevitCategory(c))
                            .ToList();
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return Enumerable.Empty<IRevitCategory>();
        }

        private List<Autodesk.Revit.DB.Category> GetVisibleCategoriesFromLinks()
        {
            var seenCategories = new HashSet<Autodesk.Revit.DB.ElementId>();
            var result = new List<Autodesk.Revit.DB.Category>();

            try
            {
                // Finds every link instance in the host document, not only the links visible in
                // this view. Per-link visibility is checked below.
                var linkInstances = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document)
                    .OfClass(typeof(Autodesk.Revit.DB.RevitLinkInstance))
                    .Cast<Autodesk.Revit.DB.RevitLinkInstance>()
                    .Where(link => link != null);

                foreach (var linkInstance in linkInstances)
                {
                    try
                    {
                        var linkedDocument = linkInstance.GetLinkDocument();
                        if (linkedDocument == null || !linkedDocument.IsValidObject)
                        {
                            continue;
                        }

                        // This collector overload returns ids of linked-document elements that are
                        // visible in the host view. That is why each id is resolved with
                        // linkedDocument.GetElement, not with the host document.
                        var visibleElementIds = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id, linkInstance.Id)
                            .WhereElementIsNotElementType()
                            .ToElementIds();

                        if (visibleElementIds.Count == 0)
                        {
                            continue;
                        }

                        foreach (var elementId in visibleElementIds)
                        {
                            // Each element has its own try block, so one failing element is logged
                            // at debug level and skipped without losing the rest of the link.
                            try
                            {
                                var element = linkedDocument.GetElement(elementId);
                                if (element is null)
                                {
                                    continue;
                                }

                                if (!IsQualifiedCategory(element))
                                {
                                    continue;
                                }

                                var category = element.Category;
                                if (category != null && seenCategories.Add(category.Id))
                                {
                                    result.Add(category);
                                }
                            }
                            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
                            {
                                PluginEntry.Logger?.Debug($"Skipping element {elementId} from link (invalid operation): {ex.Message}", nameof(GetVisibleCategoriesFromLinks));
                            }
                            catch (AccessViolationException ex)
                            {
                                PluginEntry.Logger?.Debug($"Skipping element {elementId} from link (access violation): {ex.Message}", nameof(GetVisibleCategoriesFromLinks));
                            }
                            catch (Exception ex)
                            {
                                PluginEntry.Logger?.Debug($"Skipping element {elementId} from link: {ex.Message}", nameof(GetVisibleCategoriesFromLinks));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one link is logged as a warning and the loop moves on to
                        // the next link.
                        PluginEntry.Logger?.Warning($"Failed to process categories from link instance {linkInstance.Id}: {ex.Message}", nameof(GetVisibleCategoriesFromLinks));
                    }
                }
            }
            catch (Exception ex)
            {
                // The categories already gathered before an outer failure are still returned.
                PluginEntry.Logger?.Error($"Error collecting categories from linked documents: {ex.Message}", nameof(GetVisibleCategoriesFromLinks));
            }

            return result;
        }

        private List<Autodesk.Revit.DB.Category> GetVisibleCategoriesFromHost()
        {
            try
            {
                var elements = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id)
                    .WhereElementIsNotElementType();

                var seenCategories = new HashSet<Autodesk.Revit.DB.ElementId>();
                var result = new List<Autodesk.Revit.DB.Category>();

                // Categories are deduplicated by id through the seen set, and each one is kept in
                // the order its first element is met.
                foreach (var element in elements.Where(IsQualifiedCategory))
                {
                    if (element.Category != null && seenCategories.Add(element.Category.Id))
                    {
                        result.Add(element.Category);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error($"Error collecting categories from host document: {ex.Message}", nameof(GetVisibleCategoriesFromHost));
                // Returns an empty list on failure, so GetCategoriesInView can still merge the
                // linked categories.
                return new List<Autodesk.Revit.DB.Category>();
            }
        }

        /// <summary>
        /// Decides whether an element's category is offered for display: it must have a category,
        /// and then it must be a level or belong to a top-level model category that is visible in
        /// the UI.
        /// </summary>
        private bool IsQualifiedCategory(Autodesk.Revit.DB.Element ele)
        {
            if (ele?.Category == null)
            {
                return false;
            }

            // Handle levels specially since they have Model category but should still be extracted
            if (ele is Autodesk.Revit.DB.Level)
            {
                return true;
            }

            // Skip subcategories, any elements that are not built-in categories, and elements that are not visible in the UI
            return ele.Category.CategoryType == Autodesk.Revit.DB.CategoryType.Model
                    && ele.Category.Parent == null
                    && ele.Category.IsVisibleInUI ;
        }

        /// <summary>
        /// Retrieves the elements from the Revit view that belong to the specified categories.
        /// </summary>
        /// <param name="categories">The list of the categories</param>
        /// <param name="excludeLinkedElements">Whether linked elements should be excluded.</param>
        /// <param name="elementsCategory">The categories assigned to the elements found in the view.</param>
        /// <returns>The elements belonging to the specified categories in the Revit view.</returns>
        public List<IRevitElementId> GetElementsFromViewByCategories(List<IRevitCategory> categories, bool excludeLinkedElements, out List<IRevitElementId> elementsCategory)
        {
            // The out list is assigned before collection so callers always get a list, even if
            // collection throws.
            elementsCategory = new List<IRevitElementId>();
            // Converts the requested categories to native ids once; each element's category is
            // then matched against this list with Contains.
            var categoryIds = categories.Select(c => c.Id.GetNativeElement<Autodesk.Revit.DB.ElementId>()).ToList();
            var elementsToShowElements = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id)
                .WhereElementIsNotElementType()
                .Where(ele => ele.Category != null && categoryIds.Contains(ele.Category.Id))
                .ToList();
            if (excludeLinkedElements)
            {
                elementsToShowElements = elementsToShowElements.Where(ele => ele is not Autodesk.Revit.DB.RevitLinkInstance).ToList();
            }
            elementsCategory = elementsToShowElements
                .Where(ele => ele.Category != null)
                .Select(ele => new RevitElementId(ele.Category.Id))
                .GroupBy(cat => cat, (cat) => cat)
                .Select(g => g.First())
                .Cast<IRevitElementId>()
                .ToList();

            return elementsToShowElements.Select(e => (IRevitElementId)new RevitElementId(e.Id)).ToList();
        }

        /// <summary>
        /// Get the elements from the model that are selected in the view
        /// </summary>
        /// <param name="excludeLinkedElements">Whether linked elements should be excluded.</param>
        /// <param name="elementsCategory">Will return the categories assigned to the elements in the list</param>
        /// <returns>List of element Ids</returns>
        public List<IRevitElementId> GetCurrentSelectedElements(bool excludeLinkedElements, out List<IRevitElementId> elementsCategory)
        {
            elementsCategory = new List<IRevitElementId>();
            // Reads the current selection of the view's document. Selected elements are not
            // checked against this view, and ids that resolve to no element are dropped.
            var uiDoc = new UIDocument(_view.Document);
            var selectedElements = uiDoc.Selection.GetElementIds().Select(id => uiDoc.Document.GetElement(id))
                                    .Where(ele => ele != null).ToList();
            if (excludeLinkedElements)
            {
                selectedElements = selectedElements.Where(ele => ele is not Autodesk.Revit.DB.RevitLinkInstance).ToList();
            }
            // Selected elements without a category are counted in the returned ids but add nothing
            // to elementsCategory.
            elementsCategory = selectedElements
                .Where(ele => ele.Category != null)
                .Select(ele => new RevitElementId(ele.Category.Id))
                .GroupBy(cat => cat, (cat) => cat)
                .Select(g => g.First())
                .Cast<IRevitElementId>()
                .ToList();

            return selectedElements.Select(e => (IRevitElementId)new RevitElementId(e.Id)).ToList();
        }

        public List<IRevitCategory> GetSelectedCategoriesFromView(IEnumerable<string> categoryIds, bool includeLinkedCategories)
        {
            var categories = GetCategoriesInView(includeLinkedCategories);
            // A null or empty list of ids returns every category in the view. Otherwise a category
            // is kept when its id's string form appears in categoryIds.
            if (categoryIds?.Any() == true)
            {
                return categories
                    .Where(c => categoryIds.Contains(c.Id.ToString()))
                    .ToList();
            }
            return categories.ToList();
        }

        public long GetNumberOfElements()
        {
            var collector = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id).WhereElementIsNotElementType();
            // Counts only the view's non-type elements that pass IsElementValidForExchange, using
            // a long count.
            var elements = collector.LongCount(ele => ExtensionMethods.IsElementValidForExchange(ele));
            return elements;
        }

        public List<IRevitElementId> GetElements()
        {
            var collector = new Autodesk.Revit.DB.FilteredElementCollector(_view.Document, _view.Id).WhereElementIsNotElementType();
            // Applies the same test as GetNumberOfElements, so the length of this list matches
            // that count.
            var elements = collector.Where(ele => ExtensionMethods.IsElementValidForExchange(ele)).ToList();
            return elements.Select(ele => (IRevitElementId)new RevitElementId(ele.Id)).ToList();
        }

        public bool CanCategoryBeHidden(IRevitElementId elementId)
        {
            // Asks the native view whether this category's visibility can be changed here.
            return _view.CanCategoryBeHidden(elementId.GetNativeElement<Autodesk.Revit.DB.ElementId>());
        }

        /// <inheritdoc/>
        public IEnumerable<IRevitVisibilityFilter> GetVisibilityFilters()
        {
            // The query runs lazily, so the view's filters are read again each time the result is
            // enumerated. Ids that do not resolve to a FilterElement are dropped.
            return _view.GetFilters()
                .Select(filterId => _view.Document.GetElement(filterId) as Autodesk.Revit.DB.FilterElement)
                .Where(filterElement => filterElement != null)
                .Select(filterElement => (IRevitVisibilityFilter)new RevitVisibilityFilter(filterElement))
                .Where(f => f != null);
        }

        #endregion
    }
}
