/*
 * Wraps a Revit element: ids, name, group membership, pin state, bounding box minimum, and the
 * first geometry instance transform as a nullable origin-and-basis tuple.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitElement
{
    IRevitElementId Id { get; }
    IRevitElementId GroupId { get; }
    string Name { get; }
    string UniqueId { get; }
    bool IsGroup { get; } 

    bool IsInGroup();

    bool Pinned { get; }

    IXYZProxy GetBoundingBoxMin();

    (IXYZProxy origin, IXYZProxy basisX, IXYZProxy basisY, IXYZProxy basisZ)? GetFirstGeometryInstanceTransform();

    T GetNativeElement<T>();
}
