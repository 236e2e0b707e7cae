using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     A filter that passes elements of any of its categories.
/// </summary>
internal class RevitElementMulticategoryFilter : IRevitElementMulticategoryFilter
{
    public RevitElementMulticategoryFilter(IList<IRevitElementId> categoryIds)
    {
        CategoryIds = categoryIds;
    }

    public IList<IRevitElementId> CategoryIds { get; }

    public T GetNativeElement<T>()
    {
        return (T)(object)new ElementMulticategoryFilter(CategoryIds.Select(id => id.GetNativeElement<ElementId>()).ToList());
    }
}
