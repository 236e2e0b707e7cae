/*
 * Bridges the Revit UI selection and wrapper element ids. Reading wraps each native id, and
 * writing unwraps each wrapper id and hands the whole list to Revit in one call.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitSelection : IRevitSelection
    {
        private readonly Selection _selection;

        public RevitSelection(Selection selection)
        {
            _selection = selection;
        }

        /// <summary>
        /// Builds a new list of new wrappers on each call, so changing the returned collection
        /// doesn't change the selection.
        /// </summary>
        public ICollection<IRevitElementId> GetElementIds()
        {
            var nativeIds = _selection.GetElementIds();
            return nativeIds.Select(id => (IRevitElementId)new RevitElementId(id)).ToList();
        }

        /// <summary>
        /// A null collection throws from Select before Revit is called. Each element must wrap a
        /// native ElementId.
        /// </summary>
        public void SetElementIds(ICollection<IRevitElementId> elementIds)
        {
            var nativeIds = elementIds.Select(eid => eid.GetNativeElement<ElementId>()).ToList();
            _selection.SetElementIds(nativeIds);
        }

        public T GetNativeElement<T>()
        {
            return(T)(object) _selection;
        }
    }
}
