using Autodesk.Revit.DB;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Wraps a Revit element.
/// </summary>
internal class RevitElement : IRevitElement
{
    /// <summary>
    ///     The native Revit element.
    /// </summary>
    private readonly Element _element;

    public RevitElement(Element element)
    {
        _element = element;
    }

    public IRevitElementId Id => new RevitElementId(_element.Id);

    public IRevitElementId GroupId => new RevitElementId(_element.GroupId);

    public string Name => _element.Name;

    public string UniqueId => _element.UniqueId;

    public bool IsGroup => _element is Group;

    public bool Pinned => _element.Pinned;

    public bool IsInGroup() => _element.GroupId != ElementId.InvalidElementId;

    public IXYZProxy GetBoundingBoxMin()
    {
        BoundingBoxXYZ boundingBox = _element.get_BoundingBox(null);
        return boundingBox == null ? null : new XYZProxy(boundingBox.Min);
    }

    /// <summary>
    ///     Gets the origin and basis vectors of the transform of the element's first geometry instance.
    /// </summary>
    public (IXYZProxy origin, IXYZProxy basisX, IXYZProxy basisY, IXYZProxy basisZ)? GetFirstGeometryInstanceTransform()
    {
        GeometryInstance instance = _element.GetGeometryInstance()?.FirstOrDefault();
        if (instance == null)
        {
            return null;
        }

        Transform transform = instance.Transform;
        return (new XYZProxy(transform.Origin), new XYZProxy(transform.BasisX), new XYZProxy(transform.BasisY), new XYZProxy(transform.BasisZ));
    }

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public virtual T GetNativeElement<T>()
    {
        return (T)(object)_element;
    }
}
