// Part of the stand-in for Autodesk.GeometryToolkit.exe, Autodesk's native geometry kernel: reads the "BREP" binary
// that Autodesk.GeometryUtilities.BRepAPI.BRepBinarySerializer writes (layout in that file), keeping what the stand-in
// uses: vertex positions, the vertices of each loop, face orientation, and the control points of NURBS curves and
// surfaces. A curve or surface type 0 is read as "none follows" (the writer also writes 0 for types it does not know,
// with a range after it, which no reader can tell apart).
using System.Text;

namespace GeometryToolkitStandIn;

public class BRepData
{
    public List<double[]> Vertices { get; } = new();
    public List<double[]> ControlPoints { get; } = new();
    /// <summary> Each face: whether it is reversed, and its loops as the vertex indices met along each loop. </summary>
    public List<(bool Reversed, List<List<int>> Loops)> Faces { get; } = new();
    /// <summary> The bytes that were read, without the map's slack. </summary>
    public byte[] Bytes { get; private set; }

    public static BRepData Read(byte[] bytes)
    {
        var data = new BRepData();
        using var reader = new BinaryReader(new MemoryStream(bytes));
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "BREP" || reader.ReadUInt32() != 1)
            throw new InvalidDataException("not a BREP body (expected \"BREP\" version 1)");
        uint idLength = reader.ReadUInt32(), vertexCount = reader.ReadUInt32(), edgeCount = reader.ReadUInt32(), lumpCount = reader.ReadUInt32();
        reader.ReadBytes(12 + (int)idLength + 1);

        for (uint i = 0; i < vertexCount; i++)
            data.Vertices.Add(ReadXYZ(reader));
        var edges = new List<(int V1, int V2)>();
        for (uint i = 0; i < edgeCount; i++)
        {
            edges.Add((reader.ReadInt32(), reader.ReadInt32()));
            reader.ReadByte();
            data.ReadCurve(reader);
        }
        for (uint l = 0; l < lumpCount; l++)
            for (uint s = reader.ReadUInt32(); s > 0; s--)
                for (uint f = reader.ReadUInt32(); f > 0; f--)
                {
                    bool reversed = reader.ReadByte() != 0;
                    data.ReadSurface(reader);
                    var loops = new List<List<int>>();
                    for (uint lp = reader.ReadUInt32(); lp > 0; lp--)
                    {
                        var loop = new List<int>();
                        for (uint c = reader.ReadUInt32(); c > 0; c--)
                        {
                            var edge = edges[reader.ReadInt32()];
                            loop.Add(reader.ReadByte() != 0 ? edge.V2 : edge.V1);
                        }
                        loops.Add(loop);
                    }
                    data.Faces.Add((reversed, loops));
                }
        data.Bytes = bytes[..(int)reader.BaseStream.Position];
        return data;
    }

    private static double[] ReadXYZ(BinaryReader reader) => new[] { reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble() };

    private static void Skip(BinaryReader reader, int count) => reader.BaseStream.Seek(count, SeekOrigin.Current);

    private void ReadCurve(BinaryReader reader)
    {
        byte type = reader.ReadByte();
        if (type == 0)
            return;
        Skip(reader, 17); // range
        switch (type)
        {
            case 1: Skip(reader, 48); break;  // Line: position, direction
            case 2: Skip(reader, 72); break;  // Circle: center, normal, radius
            case 3: Skip(reader, 80); break;  // Ellipse: center, normal, major radius, ratio
            case 4:                           // BCurve: degree, knots, control points, weights
                reader.ReadInt32();
                Skip(reader, 8 * (int)reader.ReadUInt32());
                for (uint n = reader.ReadUInt32(); n > 0; n--)
                    ControlPoints.Add(ReadXYZ(reader));
                Skip(reader, 8 * (int)reader.ReadUInt32());
                break;
            default: throw new InvalidDataException($"unknown curve type {type}");
        }
    }

    private void ReadSurface(BinaryReader reader)
    {
        byte type = reader.ReadByte();
        if (type == 0)
            return;
        Skip(reader, 34); // U and V ranges
        switch (type)
        {
            case 1: Skip(reader, 72); break;  // Plane: origin, normal, U axis
            case 2: Skip(reader, 88); break;  // Cone: center, axis, radius, angle, scale
            case 3: Skip(reader, 89); break;  // Torus: center, axis, radii, coordinate axis, lemon
            case 4: Skip(reader, 72); break;  // Sphere: center, radius, axis
            case 5:                           // BSurface: degrees, control point counts, knots, control points, weights
                Skip(reader, 8);
                uint uCount = reader.ReadUInt32(), vCount = reader.ReadUInt32();
                Skip(reader, 8 * (int)reader.ReadUInt32());
                Skip(reader, 8 * (int)reader.ReadUInt32());
                for (long n = (long)uCount * vCount; n > 0; n--)
                    ControlPoints.Add(ReadXYZ(reader));
                Skip(reader, 8 * (int)reader.ReadUInt32());
                break;
            case 6: Skip(reader, 96); break;  // EllipticalCone: center, axis, major radius, ratio, angle, scale
            case 7: Skip(reader, 80); break;  // Cylinder: center, axis, radius, scale
            case 8: Skip(reader, 88); break;  // EllipticalCylinder: center, axis, major radius, ratio, scale
            default: throw new InvalidDataException($"unknown surface type {type}");
        }
    }
}
