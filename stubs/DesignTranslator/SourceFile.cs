// Part of the stand-in for Autodesk.DesignTranslator.exe (see Program.cs): what it reads from a source or output file,
// and its OBJ writer. The file info of a file is the JSON array that 005 and 008 parse:
//   [ {"LENGTH_UNIT":u, "DISPLAY_LENGTH_UNIT"?:u, "DISPLAY_ANGLE_UNIT"?:u},
//     {"BODY_ID":s, "BODY_TYPE":"MESH"|"BREP"|"OTHER", "COLOR_ARRAY":[{"type":"BODY_COLOR"|"FACE_COLOR",
//      "objectId":s, "styleId":s, "red":i, "green":i, "blue":i, "alpha":i, "transparency":f}]}, ... ]
// with units as Autodesk.NativeInterop.UnitType numbers (0 when unknown). A BODY_COLOR's objectId is its body, a
// FACE_COLOR's the face's number: its index in the file's faces for OBJ and TTMESH, its entity number for STEP.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace DesignTranslatorStandIn;

internal sealed class Model
{
    public string Format;
    public Mesh Mesh;
    public List<JObject> Bodies = new();
    public long LengthUnit, AngleUnit;

    public JArray Info()
    {
        var units = new JObject { ["LENGTH_UNIT"] = LengthUnit };
        if (LengthUnit != 0)
            units["DISPLAY_LENGTH_UNIT"] = LengthUnit;
        if (AngleUnit != 0)
            units["DISPLAY_ANGLE_UNIT"] = AngleUnit;
        return new JArray(Bodies.Prepend(units));
    }

    // The source's "units" replace the file's with "override-source-units" or where the file has none; then the OBJ
    // producer's "unit-type".
    public void ApplyUnits(JObject source, JObject producer)
    {
        long units = (long?)source["units"] ?? 0;
        if (units != 0 && ((bool?)source["override-source-units"] == true || LengthUnit == 0))
            LengthUnit = units;
        if (LengthUnit == 0 && Enum.TryParse((string)producer["unit-type"], out UnitType unitType))
            LengthUnit = (long)unitType;
    }
}

internal static class SourceFile
{
    public const string PlaceholderHeader = "DesignTranslator stand-in placeholder";

    public static string FormatOf(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".obj" => "obj",
        ".ttmesh" => "ttmesh",
        ".stp" or ".step" => "stp",
        ".ifc" => "ifc",
        ".sat" or ".sab" or ".smb" or ".smt" => "sat",
        ".json" => "multi",
        ".svf" => "svf",
        ".gltf" or ".glb" => "gltf",
        _ => "other",
    };

    public static Model Read(string format, string path, JObject producer)
    {
        if (!File.Exists(path))
            throw new FileNotFoundException($"The source file '{path}' does not exist.");
        if (new FileInfo(path).Length == 0)
            throw new InvalidDataException($"The source file '{path}' is empty.");
        string firstLine = File.ReadLines(path).First();
        if (firstLine.StartsWith(PlaceholderHeader))
            return ReadPlaceholder(path);
        if (format is "stp" or "ifc" && !firstLine.TrimStart().StartsWith("ISO-10303-21"))
            throw new InvalidDataException($"'{path}' is not a STEP physical file (it does not start with ISO-10303-21).");
        return format switch
        {
            "obj" => ReadObj(path, (string)producer?["respect-hierarchy"]),
            "ttmesh" => ReadTtmesh(path),
            "stp" or "ifc" => ReadStep(path, format),
            "multi" => ReadMulti(path),
            _ => OneBody(path, format, format is "sat" ? "BREP" : "OTHER"),
        };
    }

    private static Model OneBody(string path, string format, string bodyType) =>
        new() { Format = format, Bodies = { Body(Path.GetFileNameWithoutExtension(path), bodyType, new JArray()) } };

    private static JObject Body(string id, string type, JArray colours) =>
        new() { ["BODY_ID"] = id, ["BODY_TYPE"] = type, ["COLOR_ARRAY"] = colours };

    private static JObject Colour(string type, string objectId, string styleId, Color c) => new()
    {
        ["type"] = type, ["objectId"] = objectId, ["styleId"] = styleId,
        ["red"] = c.Red, ["green"] = c.Green, ["blue"] = c.Blue, ["alpha"] = c.Alpha,
        ["transparency"] = Math.Round(1 - c.Alpha / 255.0, 4),
    };

    private static string StyleId(Color c) => $"color_{c.Red}_{c.Green}_{c.Blue}_{c.Alpha}";

    // A mesh body: one BODY_COLOR when all its faces have the same style, else a FACE_COLOR for each coloured face.
    private static JObject MeshBody(string id, Mesh mesh, List<int> faces, Func<int, string> style)
    {
        var coloured = faces.Where(f => mesh.Faces[f].FaceColor != null).ToList();
        var colours = new JArray();
        if (coloured.Count > 0 && coloured.Count == faces.Count && coloured.Select(style).Distinct().Count() == 1)
            colours.Add(Colour("BODY_COLOR", id, style(faces[0]), mesh.Faces[faces[0]].FaceColor));
        else
            foreach (int f in coloured)
                colours.Add(Colour("FACE_COLOR", f.ToString(CultureInfo.InvariantCulture), style(f), mesh.Faces[f].FaceColor));
        return Body(id, "MESH", colours);
    }

    private static Model ReadPlaceholder(string path)
    {
        var info = JArray.Parse(File.ReadLines(path).Skip(1).First());
        var units = (JObject)info[0];
        return new Model
        {
            Format = "placeholder",
            LengthUnit = (long?)units["LENGTH_UNIT"] ?? 0,
            AngleUnit = (long?)units["DISPLAY_ANGLE_UNIT"] ?? 0,
            Bodies = info.Skip(1).Cast<JObject>().ToList(),
        };
    }

    // TTMESH (MeshIO): one MESH body; the mesh colour stands for the faces that have none.
    private static Model ReadTtmesh(string path)
    {
        var mesh = new Mesh();
        MeshIO.ReadFrom(mesh, path);
        foreach (var face in mesh.Faces)
            face.FaceColor ??= mesh.MeshColor;
        var model = new Model { Format = "ttmesh", Mesh = mesh };
        model.Bodies.Add(MeshBody(mesh.ID, mesh, Enumerable.Range(0, mesh.Faces.Count).ToList(), f => StyleId(mesh.Faces[f].FaceColor)));
        return model;
    }

    // OBJ: one mesh of all faces; one MESH body for each "o"/"g" group with faces (after respect-hierarchy: None
    // makes one body, JustGroups follows "g" only), coloured by the Kd and d of its "usemtl" materials.
    private static Model ReadObj(string path, string hierarchy)
    {
        var mesh = new Mesh { ID = Path.GetFileNameWithoutExtension(path) };
        var normals = new List<Normal>();
        var materials = new Dictionary<string, Color>();
        var faceGroups = new List<string>();
        var faceMaterials = new List<string>();
        string group = mesh.ID, material = null;
        foreach (string line in File.ReadLines(path))
        {
            string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = t.Length > 1 ? string.Join(' ', t.Skip(1)) : null;
            switch (t.FirstOrDefault())
            {
                case "v":
                    mesh.Vertices.Add(new Vertex(Number(t[1]), Number(t[2]), Number(t[3])));
                    break;
                case "vn":
                    normals.Add(new Normal(Number(t[1]), Number(t[2]), Number(t[3])));
                    break;
                case "o" when hierarchy is not ("None" or "JustGroups"):
                case "g" when hierarchy != "None":
                    group = rest ?? group;
                    break;
                case "usemtl":
                    material = rest;
                    break;
                case "mtllib":
                    ReadMtl(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), rest), materials);
                    break;
                case "f":
                    var face = new Face();
                    foreach (string[] corner in t.Skip(1).Select(c => c.Split('/')))
                    {
                        face.Corners.Add(Index(corner[0], mesh.Vertices.Count, path));
                        if (corner.Length > 2 && corner[2] != "")
                            face.Normals.Add(normals[Index(corner[2], normals.Count, path)]);
                    }
                    if (face.Normals.Count != face.Corners.Count)
                        face.Normals.Clear();
                    face.FaceColor = material != null && materials.TryGetValue(material, out var colour) ? colour : null;
                    mesh.Faces.Add(face);
                    faceGroups.Add(group);
                    faceMaterials.Add(face.FaceColor != null ? material : null);
                    break;
            }
        }
        var model = new Model { Format = "obj", Mesh = mesh };
        foreach (var body in Enumerable.Range(0, mesh.Faces.Count).GroupBy(f => faceGroups[f]))
            model.Bodies.Add(MeshBody(body.Key, mesh, body.ToList(), f => faceMaterials[f]));
        return model;
    }

    private static void ReadMtl(string path, Dictionary<string, Color> materials)
    {
        if (!File.Exists(path))
            return; // as OBJ readers do, a missing library leaves the faces without colour
        string name = null;
        double[] kd = { 0.8, 0.8, 0.8 };
        double d = 1;
        void Flush()
        {
            if (name != null)
                materials[name] = new Color(Channel(kd[0]), Channel(kd[1]), Channel(kd[2]), Channel(d));
        }
        foreach (string line in File.ReadLines(path))
        {
            string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            switch (t.FirstOrDefault())
            {
                case "newmtl":
                    Flush();
                    (name, kd, d) = (string.Join(' ', t.Skip(1)), new[] { 0.8, 0.8, 0.8 }, 1);
                    break;
                case "Kd":
                    kd = t.Skip(1).Take(3).Select(Number).ToArray();
                    break;
                case "d":
                    d = Number(t[1]);
                    break;
                case "Tr":
                    d = 1 - Number(t[1]);
                    break;
            }
        }
        Flush();
    }

    private static int Channel(double value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);

    private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

    // An OBJ reference: 1-based, or negative counting back from the last element defined so far.
    private static int Index(string text, int count, string path)
    {
        int i = int.Parse(text, CultureInfo.InvariantCulture);
        int index = i < 0 ? count + i : i - 1;
        if (index < 0 || index >= count)
            throw new InvalidDataException($"'{path}': a face refers to element {i}, but {count} are defined before it.");
        return index;
    }

    // Writes the mesh as one OBJ object named by its ID, its colours as materials of a .mtl beside it.
    public static void WriteObj(Mesh mesh, string path)
    {
        var colours = mesh.Faces.Select(f => f.FaceColor ?? mesh.MeshColor).Where(c => c != null).Distinct().ToList();
        string mtl = Path.ChangeExtension(path, ".mtl");
        var obj = new StringBuilder("# written by the DesignTranslator stand-in\n");
        if (colours.Count > 0)
            obj.Append($"mtllib {Path.GetFileName(mtl)}\n");
        obj.Append($"o {mesh.ID}\n");
        foreach (var v in mesh.Vertices)
            obj.Append(FormattableString.Invariant($"v {v.X:R} {v.Y:R} {v.Z:R}\n"));
        int normals = 0;
        string current = null;
        foreach (var face in mesh.Faces)
        {
            bool withNormals = face.Normals.Count > 0 && face.Normals.Count == face.Corners.Count;
            if (withNormals)
                foreach (var n in face.Normals)
                    obj.Append(FormattableString.Invariant($"vn {n.X:R} {n.Y:R} {n.Z:R}\n"));
            string style = (face.FaceColor ?? mesh.MeshColor) is Color c ? StyleId(c) : null;
            if (style != current)
                obj.Append(style == null ? "usemtl\n" : $"usemtl {style}\n");
            current = style;
            obj.Append('f');
            for (int i = 0; i < face.Corners.Count; i++)
                obj.Append(withNormals ? $" {face.Corners[i] + 1}//{normals + i + 1}" : $" {face.Corners[i] + 1}");
            obj.Append('\n');
            normals += withNormals ? face.Normals.Count : 0;
        }
        File.WriteAllText(path, obj.ToString());
        if (colours.Count > 0)
            File.WriteAllText(mtl, string.Concat(colours.Select(c => FormattableString.Invariant(
                $"newmtl {StyleId(c)}\nKd {c.Red / 255.0:R} {c.Green / 255.0:R} {c.Blue / 255.0:R}\nd {c.Alpha / 255.0:R}\n\n"))));
    }

    // A STEP physical file (STEP or IFC). STEP: one BREP body per MANIFOLD_SOLID_BREP, coloured by the COLOUR_RGB that
    // a STYLED_ITEM of it or of one of its faces leads to. IFC: one BREP body. Units from the unit entities that the file assigns
    // (GLOBAL_UNIT_ASSIGNED_CONTEXT, IFCUNITASSIGNMENT), else from any.
    private static Model ReadStep(string path, string format)
    {
        var entities = Regex.Matches(File.ReadAllText(path), @"#(\d+)\s*=\s*(.*?);\s*(?=#\d+\s*=|ENDSEC)", RegexOptions.Singleline)
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        var model = format == "ifc" ? OneBody(path, format, "BREP") : new Model { Format = format };
        string assignment = entities.Values.FirstOrDefault(t => t.Contains("GLOBAL_UNIT_ASSIGNED_CONTEXT") || t.StartsWith("IFCUNITASSIGNMENT"));
        var units = assignment == null ? entities.Values
            : Regex.Matches(assignment, @"#(\d+)").Select(m => entities.GetValueOrDefault(m.Groups[1].Value, ""));
        foreach (string text in units)
        {
            if (Regex.Match(text, @"SI_UNIT\s*\(\s*\*?\s*,?\s*(?:\.LENGTHUNIT\.\s*,\s*)?(?:\.(\w+)\.|\$)\s*,\s*\.METRE\.") is { Success: true } si
                && (text.Contains("LENGTH_UNIT") || text.Contains(".LENGTHUNIT.")))
                model.LengthUnit = (long)Enum.Parse<UnitType>(si.Groups[1].Value + "METER", true);
            else if (Regex.Match(text, @"CONVERSION_BASED_UNIT\s*\(\s*'(\w+)'") is { Success: true } named
                && text.Contains("LENGTH_UNIT") && Enum.TryParse(named.Groups[1].Value, true, out UnitType length))
                model.LengthUnit = (long)length;
            if (text.Contains("PLANE_ANGLE_UNIT"))
                model.AngleUnit = (long)(text.Contains("'DEGREE'") ? UnitType.Degree : UnitType.Radian);
        }
        if (format == "ifc")
            return model;

        var bodies = entities.Where(e => e.Value.StartsWith("MANIFOLD_SOLID_BREP"))
            .ToDictionary(e => e.Key, e => Body(Regex.Match(e.Value, @"^MANIFOLD_SOLID_BREP\s*\(\s*'([^']+)'") is { Success: true } m
                ? m.Groups[1].Value : "#" + e.Key, "BREP", new JArray()));
        var bodyEntities = new Dictionary<string, HashSet<string>>();
        foreach (string text in entities.Values.Where(t => Regex.IsMatch(t, @"^(OVER_RIDING_)?STYLED_ITEM\s*\(")))
        {
            var refs = Regex.Matches(text, @"#(\d+)").Select(m => m.Groups[1].Value).ToList();
            string item = refs.Last(), rgb = Reachable(entities, refs.SkipLast(1)).FirstOrDefault(r => entities[r].StartsWith("COLOUR_RGB"));
            var values = rgb == null ? null : Regex.Matches(entities[rgb], @"[-+]?\d*\.?\d+(?:[Ee][-+]?\d+)?").Select(m => Channel(Number(m.Value))).ToArray();
            if (values == null || values.Length < 3)
                continue;
            var colour = new Color(values[^3], values[^2], values[^1], 255);
            if (bodies.TryGetValue(item, out var body))
                ((JArray)body["COLOR_ARRAY"]).Add(Colour("BODY_COLOR", (string)body["BODY_ID"], "#" + rgb, colour));
            else if (bodies.Keys.FirstOrDefault(b => (bodyEntities.TryGetValue(b, out var set) ? set
                     : bodyEntities[b] = Reachable(entities, new[] { b })).Contains(item)) is string owner)
                ((JArray)bodies[owner]["COLOR_ARRAY"]).Add(Colour("FACE_COLOR", item, "#" + rgb, colour));
        }
        model.Bodies.AddRange(bodies.Values);
        return model;
    }

    // The entities reachable from the given ones by their #references, the given ones included.
    private static HashSet<string> Reachable(Dictionary<string, string> entities, IEnumerable<string> start)
    {
        var seen = new HashSet<string>();
        var todo = new Stack<string>(start);
        while (todo.Count > 0)
            if (todo.Pop() is var id && entities.ContainsKey(id) && seen.Add(id))
                foreach (Match m in Regex.Matches(entities[id], @"#(\d+)"))
                    todo.Push(m.Groups[1].Value);
        return seen;
    }

    // A MULTI spec (a JSON file written by 008's SourceSpecUtil): the files its sources name must exist.
    private static Model ReadMulti(string path)
    {
        foreach (var source in JObject.Parse(File.ReadAllText(path))["sources"] ?? new JArray())
            if (source is JObject part && (string)part["path"] is string file && !File.Exists(file))
                throw new FileNotFoundException($"The file '{file}' named in '{path}' does not exist.");
        return OneBody(path, "multi", "BREP");
    }
}
