/*
 * Builds one box body by hand and runs it through the B-rep and mesh library calls. The tests
 * validate it, triangulate it, write it as SAT or SMB and read that back, and take its bounding
 * box. Because Box is fixed, its numbers can be checked exactly: 8 corners, 12 edges, extents (1,
 * 2, 3) to (5, 7, 9). Failures are checked by the exception type each call throws. The last test
 * round-trips a small coloured mesh through a TTMESH file.
 */
using Autodesk.GeometryToolkit;
using Autodesk.GeometryUtilities.BRepAPI;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using BRepIO = Autodesk.GeometryUtilities.BRepAPI.IO;
using Face = Autodesk.GeometryUtilities.MeshAPI.Face;

namespace Program.Tests;

// B-rep jobs of 007, run through Toolkit.Run and the GeometryToolkit stand-in, and MeshAPI's TTMESH files.
public class BRepTests
{
    // An axis-aligned box from (1, 2, 3) to (5, 7, 9): 8 vertices, 12 straight edges, 6 planar faces facing outward.
    private static Body Box()
    {
        var body = new Body();
        // Bit 0 of i picks x = 1 or 5, bit 1 picks y = 2 or 7, and bit 2 picks z = 3 or 9 (shift
        // binds tighter than &). For example, i = 6 (binary 110) gives (1, 7, 9).
        var v = Enumerable.Range(0, 8).Select(i => body.AddVertex(new Point3d(1 + (i & 1) * 4, 2 + (i >> 1 & 1) * 5, 3 + (i >> 2 & 1) * 6))).ToArray();
        // Keyed by the (lower, higher) vertex pair, so each of the 12 edges is made once and then
        // shared by the two faces that meet there. Without it the body would get 24 edges.
        var edges = new Dictionary<(int, int), Edge>();
        // Corners of each face in loop order: the bottom z = 3 (0, 2, 3, 1), then top z = 9, y =
        // 2, y = 7, x = 1 and x = 5.
        int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
        foreach (var q in quads)
        {
            // The normal is Direction(first→second) * Direction(first→fourth). For the bottom quad
            // that is (0, 5, 0) * (4, 0, 0); as a cross product this gives (0, 0, -20), which
            // points down and out of the box.
            var loop = body.AddFace(new Plane(v[q[0]].Position, Direction(v[q[0]], v[q[1]]) * Direction(v[q[0]], v[q[3]]), Direction(v[q[0]], v[q[1]])), false).AddLoop();
            for (int k = 0; k < 4; k++)
            {
                // The % 4 closes the loop from the fourth corner back to the first. lo and hi
                // order the pair so both faces find the shared edge under one key.
                int a = q[k], b = q[(k + 1) % 4], lo = Math.Min(a, b), hi = Math.Max(a, b);
                if (!edges.TryGetValue((lo, hi), out var edge))
                    edges[(lo, hi)] = edge = body.AddEdge(new Line(v[lo].Position, Direction(v[lo], v[hi])), v[lo], v[hi], false);
                // Edges always run from lo to hi, so a co-edge is reversed when the loop walks
                // from higher to lower. On the bottom loop 0→2→3→1, the steps 3→1 and 1→0 are
                // reversed.
                loop.AddCoEdge(edge, a > b);
            }
        }
        return body;
    }

    /// <summary>
    /// Not normalized: the length is the edge length, e.g. 4 from vertex 0 to vertex 1.
    /// </summary>
    private static Vector3d Direction(Autodesk.GeometryUtilities.BRepAPI.Vertex from, Autodesk.GeometryUtilities.BRepAPI.Vertex to) =>
        new Vector3d(to.Position.X - from.Position.X, to.Position.Y - from.Position.Y, to.Position.Z - from.Position.Z);

    private static string NewFolder() => TranslatorTests.NewFolder();

    [Fact]
    public void BodyIsBuiltAndValidated()
    {
        var box = Box();
        box.Validate();
        Assert.Equal(12, box.Edges.Count);

        // A loop without co-edges makes the body invalid: the library's own exception says so.
        box.Lumps[0].Shells[0].Faces[0].Loops[0].CoEdges.Clear();
        Assert.Throws<ValidateGeometryException>(() => box.Validate());
        // A body with nothing added fails validation as well.
        Assert.Throws<ValidateGeometryException>(() => new Body().Validate());
    }

    [Fact]
    public void BodyBecomesTriangleMesh()
    {
        var mesh = BRepIO.BRepToMesh(Box(), new BRepToMeshOptions { SurfaceTolerance = 0.01, MaxEdgeLength = 2 });

        Assert.False(string.IsNullOrEmpty(mesh.ID));
        Assert.Equal(8, mesh.Vertices.Count);
        // Twelve triangles are six quads split in two. The count of 8 vertices means the corners
        // are shared between faces, not repeated per face.
        Assert.Equal(12, mesh.Faces.Count);
        Assert.All(mesh.Faces, f => Assert.Equal(3, f.Corners.Count));
        // The first face is the bottom (z = 3): its triangles face down, their corners lie on it.
        Assert.Equal(-1, mesh.Faces[0].Normals[0].Z, 9);
        Assert.All(mesh.Faces[0].Corners, c => Assert.Equal(3, mesh.Vertices[c].Z));
    }

    [Fact]
    public void AsmFileIsWrittenThenReadBackAsMesh()
    {
        string folder = NewFolder();
        // The name "box" and the SAT format give box.sat in OutputDirectory, the path read next.
        BRepIO.BRepToAsmFile(Box(), "box", new BRepSaveOptions { OutputDirectory = folder, Format = BRepSaveFormat.SAT });
        string file = Path.Combine(folder, "box.sat");
        Assert.True(File.Exists(file));

        var red = new SourceInfo { Styles = { new StyleInfo { RenderStyleId = "red", UsedFor = ColorSourceType.BODY_COLOR, DiffuseColor = new Color(255, 0, 0, 255) } } };
        // The body-colour style in the SourceInfo becomes the mesh's MeshColor, as the assert
        // below checks.
        var mesh = BRepIO.BRepToMesh(file, new BRepToMeshOptions { NormalTolerance = 10 }, red);

        Assert.Equal(12, mesh.Faces.Count);
        Assert.Equal(new Color(255, 0, 0, 255), mesh.MeshColor);
    }

    [Fact]
    public void BoundingBoxOfBodyAndOfFile()
    {
        string folder = NewFolder();
        BRepIO.BRepToAsmFile(Box(), "box", new BRepSaveOptions { OutputDirectory = folder });

        // The same checks run on the body and on the file written from it. Without a Format, that
        // file is box.smb.
        foreach (var box in new[] { Query.GetBoundingBox(Box()), Query.GetBoundingBox(Path.Combine(folder, "box.smb")) })
        {
            Assert.Equal(BoundingBox3d.BoundingBoxType.AxisAligned, box.Type);
            Assert.Equal(new Point3d(1, 2, 3), box.Min);
            Assert.Equal(new Point3d(5, 7, 9), box.Max);
        }
    }

    [Fact]
    public void DebugCheckSumTellsEqualFromDifferent()
    {
        // True means the strings differ. Equal inputs give false and an empty message; a
        // difference gives true with the differing token quoted, here '29' against '22'.
        Assert.False(DebugCheckSumHelper.DebugCheckSum("11 22 33", "11 22 33", out string same));
        Assert.Equal(string.Empty, same);

        Assert.True(DebugCheckSumHelper.DebugCheckSum("11 29 33", "11 22 33", out string diff));
        Assert.Contains("'29'", diff);
    }

    [Fact]
    public void MissingAsmFileGivesLibraryExceptions()
    {
        string missing = Path.Combine(NewFolder(), "missing.sat");
        Assert.Throws<MeshException>(() => BRepIO.BRepToMesh(missing));
        // The same missing path throws a different exception type from each call.
        Assert.Throws<Autodesk.NativeInterop.ToolkitException>(() => Query.GetBoundingBox(missing));
    }

    [Fact]
    public void TtmeshFilesKeepMeshesAndSkipUnreadablePaths()
    {
        var mesh = new Mesh { MeshColor = new Color(1, 2, 3, 4), WantOutputColorInfo = true };
        mesh.Vertices.AddRange(new[] { new Autodesk.GeometryUtilities.MeshAPI.Vertex(0, 0, 0), new(1, 0, 0), new(0, 1, 0) });
        mesh.Faces.Add(new Face { Corners = { 0, 1, 2 }, Normals = { new(0, 0, 1), new(0, 0, 1), new(0, 0, 1) }, FaceColor = new Color(9, 8, 7, 6) });
        string folder = NewFolder(), file = Path.Combine(folder, "a.ttmesh"), empty = Path.Combine(folder, "empty.ttmesh");
        File.WriteAllBytes(empty, Array.Empty<byte>());

        MeshIO.WriteTo(new List<(Mesh, string)> { (mesh, file) });
        // Given several paths, ReadFrom drops the zero-byte and missing files without throwing, so
        // one entry is left.
        var read = MeshIO.ReadFrom(new[] { file, empty, Path.Combine(folder, "missing.ttmesh") });

        var back = Assert.Single(read).Value;
        Assert.Equal(mesh.ID, back.ID);
        Assert.Equal(mesh.MeshColor, back.MeshColor);
        Assert.True(back.WantOutputColorInfo);
        Assert.Equal(1, back.Vertices[1].X);
        Assert.Equal(new[] { 0, 1, 2 }, back.Faces[0].Corners);
        Assert.Equal(1, back.Faces[0].Normals[2].Z);
        Assert.Equal(new Color(9, 8, 7, 6), back.Faces[0].FaceColor);
        // The single-mesh overload does not skip bad files: on the zero-byte file it throws
        // MeshException.
        Assert.Throws<MeshException>(() => MeshIO.ReadFrom(new Mesh(), empty));
    }
}
