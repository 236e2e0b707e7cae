/*
 * A face binds a surface and an orientation flag to its boundary loops; Validate requires a
 * surface and at least one loop, then validates each loop.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI;

public class Face : TopologicalEntity
{
    internal Face(Surface geometry, bool reversed)
    {
        Geometry = geometry;
        Reversed = reversed;
    }
    public Surface Geometry { get; set; }
    public bool Reversed { get; set; }
    public TopologyCollection<Loop> Loops { get; } = new TopologyCollection<Loop>();
    public Loop AddLoop()
    {
        Loop loop = new Loop();
        // The new loop takes the face's owner as its owner, not the face itself.
        loop.Owner = Owner;
        Loops.Add(loop);
        return loop;
    }
    public override void Validate()
    {
        // Base validation runs before the face's own checks, and a missing surface is reported
        // before an empty loop list.
        base.Validate(); if (Geometry is null)
        {
            throw new ValidateGeometryException("No surface specified for face.");
        }
        if (Loops.Count == 0)
        {
            throw new ValidateGeometryException("The face must contain at least one loop.");
        }
        foreach (Loop loop in Loops)
        {
            loop.Validate();
        }
    }
}
