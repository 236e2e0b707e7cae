using RevitConnector.RevitAPI.Enums;
using System.Collections.Generic;

namespace RevitConnector.RevitAPI.Interfaces
{
    /// <summary>
    /// Define the Revit View interface to abstract the Revit API.
    /// </summary>
    interface IRevitView : IRevitElement
    {
        /// <summary>
        /// The type of the view
        /// </summary>
        RevitViewType ViewType { get; }

        /// <summary>
        /// Returns true if the view is a template.
        /// </summary>
        bool IsTemplate { get; }

        /// <summary>
        /// Get the document.
        /// </summary>
        IRevitDocument Document { get; }

        #region Category filters

        /// <summary>
        /// Temporary hide of a single category. Categories and elements are both passed as
        /// IRevitElementId, so the signature cannot stop an element id being passed here by
        /// mistake; the caller must supply a category id. Temporary hide and isolate state is ended
        /// through DisableTemporaryViewMode, not through the filter or category-visibility methods
        /// below.
        /// </summary>
        void HideCategoryTemporary(IRevitElementId categoryId);

        /// <summary>
        /// Isolates the given categories, so that while the temporary mode lasts only elements of
        /// these categories stay shown. The ids must be category ids, for example ones taken from
        /// GetCategoriesInView, not element ids from the element queries. IList is required here,
        /// whereas IsolateElementsTemporary accepts any ICollection.
        /// </summary>
        void IsolateCategoriesTemporary(IList<IRevitElementId> categoryIds);

        /// <summary>
        /// Element-level counterpart of IsolateCategoriesTemporary: the ids are element ids, and
        /// only these elements stay shown while the temporary mode lasts. ICollection lets a set or
        /// a list of ids be passed without conversion. ApplyElementFilter is the non-temporary
        /// route to the same result; the filter id it returns can later be passed to RemoveFilter.
        /// </summary>
        void IsolateElementsTemporary(ICollection<IRevitElementId> elementIds);

        /// <summary>
        /// Set the visibility for the filter.
        /// </summary>
        void SetFilterVisibility(IRevitElementId filterId, bool visible);

        /// <summary>
        /// Remove the filter.
        /// </summary>
        void RemoveFilter(IRevitElementId filterId);

        /// <summary>
        /// Disable temporary view mode.
        /// </summary>
        void DisableTemporaryViewMode(RevitTemporaryViewMode mode);

        /// <summary>
        /// Apply isolate elements from a list.
        /// </summary>
        /// <returns>The filter IRevitElementId</returns>
        IRevitElementId ApplyElementFilter(List<IRevitElementId> elementsToShow);

        /// <summary>
        /// Get element Ids from this view.
        /// </summary>
        List<IRevitElementId> GetElementsFromView(bool excludeLinkedElements, out List<IRevitElementId> elementsCategory);

        /// <summary>
        /// Make sure category is visible in the view, or is going to be ignored.
        /// </summary>
        List<IRevitElementId> MakeSureCategoryIsVisibleInTheView(List<IRevitElementId> revitCategories);

        /// <summary>
        /// Reset the visibility of the categories in the view.
        /// </summary>
        void ResetCategoryVisibilityInView(List<IRevitElementId> revitCategories);

        /// <summary>
        /// Temporary disable visibility and selection filter,
        /// </summary>
        List<IRevitElementId> DisableFilters();

        /// <summary>
        /// Temporary enable visibility and selection filter,
        /// </summary>
        void EnableFilters(List<IRevitElementId> filterElements);

        /// <summary>
        /// Get a list of categories in ths view.
        /// </summary>
        IEnumerable<IRevitCategory> GetCategoriesInView(
            bool includeLinkedCategories);

        #endregion

        #region Visibility filters

        /// <summary>
        /// Method to Get visibility filters
        /// </summary>
        IEnumerable<BaseRevitConnector.RevitAPI.Interfaces.IRevitVisibilityFilter> GetVisibilityFilters();


        /// <summary>
        /// Disable temporarly visibility filters,
        /// </summary>
        Dictionary<IRevitElementId, bool> ApplyTemporaryFilters(IEnumerable<long> revitVisibilityFilters);

        /// <summary>
        /// Finds elements matching visibility filters strings.
        /// </summary>
        /// <param name="revitVisibilityFilters">Visibility filters.</param>
        /// <param name="excludeLinkedElements">Flag to exclude linked elements.</param>
        /// <param name="elementsCategory">Output list of element categories.</param>
        /// <returns>List of element IDs matching the visibility filters.</returns>
        List<IRevitElementId> GetElementsMatchingVisibilityFilters(
            IEnumerable<long> revitVisibilityFilters,
            bool excludeLinkedElements,
            out List<IRevitElementId> elementsCategory);

        /// <summary>
        /// Restore temporary disabled filters.
        /// </summary>
        void RestoreOriginalFilters(Dictionary<IRevitElementId, bool> olderStatus);

        #endregion

        /// <summary>
        /// Get element Ids by categories in this view.
        /// <param name="categories">The list of categories to get elements from.</param>
        /// <param name="elementsCategory">Output list of element categories.</param>
        /// </summary>
        List<IRevitElementId> GetElementsFromViewByCategories(List<IRevitCategory> categories,
            bool excludeLinkedElements,
            out List<IRevitElementId> elementsCategory);

        /// <summary>
        /// Get element Ids by current selection in this view.
        /// </summary>
        /// <param name="elementsCategory">Output list of element categories.</param>
        List<IRevitElementId> GetCurrentSelectedElements(bool excludeLinkedElements, out List<IRevitElementId> elementsCategory);

        /// <summary>
        /// Get selected categories from current Revit selection.
        /// </summary>
        List<IRevitCategory> GetSelectedCategoriesFromView(IEnumerable<string> categoryIds, bool includeLinkedCategories);

        /// <summary>
        /// Returns number of total elements in document matching filters.
        /// </summary>
        long GetNumberOfElements();

        /// <summary>
        /// Returns element IDs matching filters export.
        /// </summary>
        List<IRevitElementId> GetElements();

        /// <summary>
        /// Returns true if the category can be hidden in this view.
        /// </summary>
        bool CanCategoryBeHidden(IRevitElementId elementId);
    }
}
