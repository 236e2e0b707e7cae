/*
 * Wraps a Revit FilterElement behind IRevitVisibilityFilter, reading its id and name from the
 * wrapped element on each access.
 */
using BaseRevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Models;

namespace BaseRevitConnector.RevitAPI.Models
{
    internal class RevitVisibilityFilter : IRevitVisibilityFilter
    {
        public RevitVisibilityFilter(Autodesk.Revit.DB.FilterElement filterElement)
        {
            FilterElement = filterElement;
        }

        /// <summary>
        /// A new RevitElementId wrapper is built on every read.
        /// </summary>
        public IRevitElementId ElementId => new RevitElementId(FilterElement.Id);
        public string Name => FilterElement.Name;

        internal Autodesk.Revit.DB.FilterElement FilterElement { get; }
    }
}
