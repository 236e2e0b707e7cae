using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI;

/// <summary>
/// Represents a body: a set of faces completely enclosing a volume. The faces are grouped into one or
/// several closed and oriented shells.
/// 
/// This class also owns all vertices and edges of its faces.
/// </summary>
public class Body : TopologicalEntity
{
    /// <summary>
    /// Every new body starts with its own GUID string as its ID.
    /// </summary>
    private string _id = Guid.NewGuid().ToString();

    /// <summary>
    /// Creates an empty body.
    /// </summary>
    public Body()
    {
        // A body is its own owner, so owner references from its children end here.
        Owner = this;
    }

    /// <summary>
    /// Adds a vertex to the body.
    /// </summary>
    public Vertex AddVertex(Point3d point)
    {
        var v = new Vertex(point);
        // Vertices, edges and lumps created here are owned by the body, not by any face or shell
        // that later uses them.
        v.Owner = this;
        Vertices.Add(v);
        return v;
    }

    /// <summary>
    /// Adds an edge to the body.
    /// </summary>
    public Edge AddEdge(Curve curve, Vertex vertex1, Vertex vertex2, bool reversed)
    {
        var e = new Edge(curve, vertex1, vertex2, reversed);
        e.Owner = this;
        Edges.Add(e);
        return e;
    }

    /// <summary>
    /// Adds a lump to the body.
    /// </summary>
    public Lump AddLump()
    {
        var l = new Lump();
        l.Owner = this;
        Lumps.Add(l);
        return l;
    }

    /// <inheritdoc/>
    public override void Validate()
    {
        // Checks run in order vertices, edges, lumps. The first empty collection or failing child
        // throws, so later parts are not checked.
        if (Vertices.Count == 0)
        {
            throw new ValidateGeometryException("The body contains no vertices.");
        }
        foreach (var v in Vertices)
        {
            v.Validate();
        }

        if (Edges.Count == 0)
        {
            throw new ValidateGeometryException("The body contains no edges.");
        }
        foreach (var e in Edges)
        {
            e.Validate();
        }

        if (Lumps.Count == 0)
        {
            throw new ValidateGeometryException("The body contains no lumps.");
        }
        foreach (var l in Lumps)
        {
            l.Validate();
        }
    }

    /// <summary>
    /// A unique identifier for the body. If set to null or empty, a new unique identifier is generated.
    /// </summary>
    public string ID
    {
        get => _id;
        // Whitespace-only values are treated like null or empty, so ID is never blank.
        set => _id = string.IsNullOrWhiteSpace(value) ? Guid.NewGuid().ToString() : value;
    }

    /// <summary>
    /// The list of vertices, owned by the body.
    /// </summary>
    public TopologyCollection<Vertex> Vertices { get; } = new TopologyCollection<Vertex>();

    /// <summary>
    /// The list of edges, owned by the body.
    /// </summary>
    public TopologyCollection<Edge> Edges { get; } = new TopologyCollection<Edge>();

    /// <summary>
    /// The list of lumps. Each lump is a set of shells enclosing a volume.
    /// </summary>
    public TopologyCollection<Lump> Lumps { get; } = new TopologyCollection<Lump>();
}
