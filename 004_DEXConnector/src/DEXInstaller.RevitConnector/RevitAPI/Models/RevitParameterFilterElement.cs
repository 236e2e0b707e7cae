/*
 * Wraps a native ParameterFilterElement on top of the RevitElement base. Its static factory
 * unwraps a document and category ids, has Revit create the filter, and returns the result
 * wrapped.
 */
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;
using System.Linq;
using System.Collections.Generic;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitParameterFilterElement : RevitElement, IRevitParameterFilterElement
    {
        private readonly ParameterFilterElement _filterElement;

        public RevitParameterFilterElement(ParameterFilterElement filterElement) : base(filterElement)
        {
            _filterElement = filterElement;
        }

        /// <summary>
        /// The document must wrap a native Document and each category id a native ElementId. The
        /// factory adds no checks of its own, so any rules on name or categories come from
        /// ParameterFilterElement.Create.
        /// </summary>
        public static IRevitParameterFilterElement Create(IRevitDocument document, string name, ICollection<IRevitElementId> categoryIds)
        {
            var nativeDoc = document.GetNativeElement<Document>();
            var nativeCategoryIds = categoryIds.Select(id => id.GetNativeElement<ElementId>()).ToList();
            var nativeFilter = ParameterFilterElement.Create(nativeDoc, name, nativeCategoryIds);
            return new RevitParameterFilterElement(nativeFilter);
        }

        /// <summary>
        /// Overrides the base to return the ParameterFilterElement field set in the constructor.
        /// </summary>
        public override T GetNativeElement<T>() => (T)(object)_filterElement;
    }
}
