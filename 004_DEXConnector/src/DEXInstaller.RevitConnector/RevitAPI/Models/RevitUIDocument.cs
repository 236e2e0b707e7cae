/*
 * Wraps a Revit UIDocument, exposing its document, selection and active view as fresh wrappers and
 * showing a given set of elements. It also runs a placement prompt for a family type that ends
 * once one instance has been placed. The prompt subscribes a document-change handler before
 * starting and removes it in a finally block, so the handler never outlives the call.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.DB.Events;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitUIDocument : IRevitUIDocument
    {
        private readonly UIDocument _uiDocument;

        public RevitUIDocument(UIDocument uiDocument)
        {
            _uiDocument = uiDocument;
        }

        /// <summary>
        /// Each property builds a new wrapper on every read, so two reads are never the same object
        /// by reference.
        /// </summary>
        public IRevitDocument Document => new RevitDocument(_uiDocument.Document); // Wrap Document as IRevitDocument  
        public IRevitSelection Selection => new RevitSelection(_uiDocument.Selection);  
        public IRevitView ActiveGraphicalView => new RevitView(_uiDocument.ActiveGraphicalView);

        public void ShowElements(System.Collections.Generic.ICollection<IRevitElementId> elementIds)
        {
            var nativeIds = elementIds.Select(id => id.GetNativeElement<ElementId>()).ToList();
            _uiDocument.ShowElements(nativeIds);
        }

        /// <summary>
        /// Does nothing when the id doesn't resolve to a FamilySymbol, for example when it names
        /// some other kind of element or nothing at all.
        /// </summary>
        public void PromptForFamilyInstancePlacement(IRevitElementId familySymbolId)
        {
            ElementId? nativeId = familySymbolId.GetNativeElement<ElementId>();
            if (_uiDocument.Document.GetElement(nativeId) is FamilySymbol familySymbol)
            {
                // Captured by the handler so the escape key is sent once, on the first change that
                // adds any element, even if more changes follow before the prompt returns.
                bool placed = false;
                // attach document context event to detect placed instance and send escape
                System.EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs> handler = null;
                handler = (sender, args) =>
                {
                    if (args.GetAddedElementIds().Count > 0 && !placed)
                    {
                        placed = true;
                        RevitAPI.SendEscapeKey();
                    }
                };
                _uiDocument.Application.Application.DocumentChanged += handler;
                try
                {
                    // Cancelling the prompt surfaces as OperationCanceledException, and the empty
                    // catch below treats that as a normal end.
                    _uiDocument.PromptForFamilyInstancePlacement(familySymbol);
                }
                catch(Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                }
                finally
                {
                    // Unsubscribes on every exit path, including exceptions other than
                    // cancellation, which still propagate to the caller.
                    _uiDocument.Application.Application.DocumentChanged -= handler;
                }

            }
        }

        public T GetNativeElement<T>()
        {
            return(T)(object) _uiDocument;
        }
    }
}
