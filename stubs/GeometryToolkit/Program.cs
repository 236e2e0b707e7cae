// Stands in for Autodesk.GeometryToolkit.exe, Autodesk's native geometry kernel, which Autodesk.GeometryToolkit's
// Toolkit.Run starts next to its own assembly with "/file <request.json>" or "/pipe <name>" (see NativeExeTransport).
// A plain stand-in, answering for each input source, keyed by the source's name, or "<name>_ToolkitError":
// - input "brep": the body that BRepBinarySerializer wrote into the named memory-mapped file <name> (off Windows the
//   file of that name in the temp folder); input "sat": an ASM file that this stand-in wrote (see WriteAsmFile).
// - output "mesh": a plain tessellation, one fan of triangles per loop of vertices, with a flat normal at each corner
//   (exact for planar faces bounded by straight edges; curved faces and holes are not followed; the
//   brep-to-mesh-options are not used). The mesh is written with MeshIO into "<output-folder>/<mesh-id>.tmp", in the
//   layout MeshBinaryDeserializer reads; a body colour among the "source-infos" styles becomes the mesh colour.
// - output "sat": the body is written to "file-path" (see WriteAsmFile).
// - output "query_boundingbox": the axis-aligned box of the body's vertices and NURBS control points.
// - input "query_debugchecksum": the two checksums are compared word by word.
// Anything else (other input or output types, a minimum oriented box, an ASM file made elsewhere) gets an error.
using System.IO.MemoryMappedFiles;
using System.Text;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;
using StandIns;

namespace GeometryToolkitStandIn;

public static class Program
{
    private const string AsmTextHeader = "GeometryToolkit stand-in ASM text file";

    public static int Main(string[] args) => NativeExeTransport.Run(args, Answer);

    private static string Answer(string requestText)
    {
        var request = JObject.Parse(requestText);
        var input = (JObject)request["input"];
        var output = (JObject)request["output"];
        var reply = new JObject();
        var sources = (JArray)input["sources"];
        for (int i = 0; i < sources.Count; i++)
        {
            string name = (string)sources[i]["name"];
            try
            {
                reply[name] = AnswerSource(name, input, output, (JObject)input["source-infos"]?[i]);
            }
            catch (Exception ex)
            {
                reply[name + "_ToolkitError"] = ex.Message;
            }
        }
        return reply.ToString();
    }

    private static JObject AnswerSource(string name, JObject input, JObject output, JObject sourceInfo)
    {
        string inputType = (string)input["type"];
        if (inputType == "query_debugchecksum")
            return CompareChecksums((string)input["checksum-base"], (string)input["checksum-current"]);

        BRepData body = inputType switch
        {
            "brep" => BRepData.Read(ReadNamedMap(name)),
            "sat" => BRepData.Read(ReadAsmFile(name)),
            _ => throw new NotSupportedException($"Input type '{inputType}' is not supported by the GeometryToolkit stand-in."),
        };
        string outputType = (string)output["type"];
        switch (outputType)
        {
            case "mesh":
                string meshId = (string)output["mesh-id"];
                var mesh = Tessellate(body);
                mesh.ID = meshId;
                mesh.WantOutputColorInfo = (bool?)output["want-colors-for-polygon"] ?? false;
                mesh.MeshColor = BodyColor(sourceInfo);
                MeshIO.WriteTo(mesh, Path.Combine((string)output["output-folder"], meshId + ".tmp"));
                return new JObject { ["outputFile"] = meshId };
            case "sat":
                string filePath = (string)output["file-path"];
                WriteAsmFile(body, filePath, (bool?)output["is-text"] ?? false);
                return new JObject { ["outputFile"] = filePath };
            case "query_boundingbox":
                return new JObject { ["boundingBox"] = BoundingBox(body, (string)output["boundingbox-type"]).ToString() };
            default:
                throw new NotSupportedException($"Output type '{outputType}' is not supported by the GeometryToolkit stand-in.");
        }
    }

    private static byte[] ReadNamedMap(string name)
    {
        if (!OperatingSystem.IsWindows())
            return File.ReadAllBytes(Path.Combine(Path.GetTempPath(), name));
        using var map = MemoryMappedFile.OpenExisting(name);
        using var view = map.CreateViewStream();
        var bytes = new MemoryStream();
        view.CopyTo(bytes);
        return bytes.ToArray();
    }

    // An ASM file of the stand-in holds the BREP bytes as they are (binary) or in base64 after a header line (text).
    private static void WriteAsmFile(BRepData body, string path, bool isText)
    {
        if (isText)
            File.WriteAllText(path, AsmTextHeader + "\n" + Convert.ToBase64String(body.Bytes) + "\n");
        else
            File.WriteAllBytes(path, body.Bytes);
    }

    private static byte[] ReadAsmFile(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        if (bytes.Length >= 4 && Encoding.ASCII.GetString(bytes, 0, 4) == "BREP")
            return bytes;
        string[] lines = Encoding.UTF8.GetString(bytes).Split('\n');
        if (lines[0].Trim() != AsmTextHeader)
            throw new NotSupportedException($"'{path}' is not an ASM file written by the GeometryToolkit stand-in.");
        return Convert.FromBase64String(lines[1].Trim());
    }

    private static Mesh Tessellate(BRepData body)
    {
        var mesh = new Mesh();
        foreach (var v in body.Vertices)
            mesh.Vertices.Add(new Vertex(v[0], v[1], v[2]));
        foreach (var (reversed, loops) in body.Faces)
            foreach (var loop in loops)
            {
                var corners = loop.Where((v, i) => i == 0 || v != loop[i - 1]).ToList();
                if (corners.Count > 1 && corners[^1] == corners[0])
                    corners.RemoveAt(corners.Count - 1);
                if (corners.Any(c => c < 0 || c >= body.Vertices.Count))
                    throw new InvalidDataException("A loop runs through a vertex that is not in the body.");
                if (reversed)
                    corners.Reverse();
                var normal = NewellNormal(corners.Select(c => body.Vertices[c]).ToList());
                for (int i = 1; i + 1 < corners.Count; i++)
                    mesh.Faces.Add(new Face
                    {
                        Corners = new List<int> { corners[0], corners[i], corners[i + 1] },
                        Normals = Enumerable.Range(0, 3).Select(_ => new Normal(normal[0], normal[1], normal[2])).ToList(),
                    });
            }
        return mesh;
    }

    // Unit normal of a polygon (Newell's method); zero for a degenerate one.
    private static double[] NewellNormal(List<double[]> points)
    {
        var n = new double[3];
        for (int i = 0; i < points.Count; i++)
        {
            var (p, q) = (points[i], points[(i + 1) % points.Count]);
            n[0] += (p[1] - q[1]) * (p[2] + q[2]);
            n[1] += (p[2] - q[2]) * (p[0] + q[0]);
            n[2] += (p[0] - q[0]) * (p[1] + q[1]);
        }
        double length = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
        return length > 0 ? n.Select(x => x / length).ToArray() : n;
    }

    private static Color BodyColor(JObject sourceInfo)
    {
        var style = sourceInfo?["styles"]?.FirstOrDefault(s => (string)s["used-for"] == nameof(ColorSourceType.BODY_COLOR));
        var c = style?["diffuse-color"];
        return c == null ? null : new Color((int)c["red"], (int)c["green"], (int)c["blue"], (int)c["alpha"]);
    }

    private static JObject BoundingBox(BRepData body, string type)
    {
        if (type != nameof(BoundingBox3d.BoundingBoxType.AxisAligned))
            throw new NotSupportedException($"The GeometryToolkit stand-in computes only AxisAligned bounding boxes, not '{type}'.");
        var points = body.Vertices.Concat(body.ControlPoints).ToList();
        if (points.Count == 0)
            throw new InvalidDataException("The body has no vertices.");
        return new JObject
        {
            ["min"] = new JArray(Enumerable.Range(0, 3).Select(k => points.Min(p => p[k]))),
            ["max"] = new JArray(Enumerable.Range(0, 3).Select(k => points.Max(p => p[k]))),
            ["boundingBoxType"] = type,
        };
    }

    // An empty answer means "no difference"; otherwise checksumDifference lists the words that differ.
    private static JObject CompareChecksums(string checksumBase, string checksumCurrent)
    {
        string[] baseWords = checksumBase.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string[] currentWords = checksumCurrent.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        var differences = Enumerable.Range(0, Math.Max(baseWords.Length, currentWords.Length))
            .Select(i => (i, b: i < baseWords.Length ? baseWords[i] : "(none)", c: i < currentWords.Length ? currentWords[i] : "(none)"))
            .Where(d => d.b != d.c)
            .Select(d => $"word {d.i + 1}: base '{d.b}', current '{d.c}'")
            .ToList();
        return differences.Count == 0 ? new JObject() : new JObject { ["checksumDifference"] = string.Join("; ", differences) };
    }
}
