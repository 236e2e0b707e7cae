/*
 * Wraps the UI document: the underlying document, selection, active graphical view, showing given
 * elements, and prompting placement of a family symbol.
 */
using System.Collections.Generic;

namespace RevitConnector.RevitAPI.Interfaces;
internal interface IRevitUIDocument
{
    IRevitDocument Document { get; }

    IRevitSelection Selection { get; }

    IRevitView ActiveGraphicalView { get; }

    void ShowElements(ICollection<IRevitElementId> elementIds);

    void PromptForFamilyInstancePlacement(IRevitElementId familySymbolId);

    T GetNativeElement<T>();
}
