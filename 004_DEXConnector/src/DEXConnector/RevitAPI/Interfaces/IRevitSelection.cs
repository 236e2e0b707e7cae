/*
 * Reads and replaces the set of selected element ids.
 */
using System.Collections.Generic;

namespace RevitConnector.RevitAPI.Interfaces;
internal interface IRevitSelection
{
    ICollection<IRevitElementId> GetElementIds();

    void SetElementIds(ICollection<IRevitElementId> elementIds);

    T GetNativeElement<T>();
}
