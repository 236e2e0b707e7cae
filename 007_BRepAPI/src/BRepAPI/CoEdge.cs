/*
 * A coedge is one use of a body edge inside a loop, carrying its own reversed flag; validation
 * requires an edge and then validates that edge.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI;

public class CoEdge : TopologicalEntity
{
    /// <summary>
    /// The constructor is internal, so only code in this assembly can create coedges.
    /// </summary>
    internal CoEdge(Edge edge, bool reversed)
    {
        Edge = edge;
        Reversed = reversed;
    }
    public Edge Edge { get; set; }
    public bool Reversed { get; set; }
    public override void Validate()
    {
        base.Validate();
        if (Edge is null)
        {
            throw new ValidateGeometryException("No edge specified for coedge.");
        }
        Edge.Validate();
    }
}
