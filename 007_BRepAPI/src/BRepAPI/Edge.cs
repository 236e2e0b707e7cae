/*
 * An edge ties a curve to a start and an end vertex plus a reversed flag; Validate only checks
 * that all three references are set.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI;

public class Edge : TopologicalEntity
{
    /// <summary>
    /// The constructor is internal, so outside this assembly edges come from Body.AddEdge, which
    /// also sets the owner and adds the edge to the body.
    /// </summary>
    internal Edge(Curve geometry, Vertex vertex1, Vertex vertex2, bool reversed)
    {
        Geometry = geometry;
        Vertex1 = vertex1;
        Vertex2 = vertex2;
        Reversed = reversed;
    }
    public Curve Geometry { get; set; }
    public Vertex Vertex1 { get; set; }
    public Vertex Vertex2 { get; set; }
    public bool Reversed { get; set; }
    public override void Validate()
    {
        base.Validate();
        // Checks run in the order curve, start vertex, end vertex, so only the first missing one
        // is reported; the vertices themselves are not validated here.
        if (Geometry is null)
        {
            throw new ValidateGeometryException("No curve specified for edge.");
        }
        if (Vertex1 is null)
        {
            throw new ValidateGeometryException("No start vertex specified for edge.");
        }
        if (Vertex2 is null)
        {
            throw new ValidateGeometryException("No end vertex specified for edge.");
        }
    }
}
