// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB): FDX export and import through the Data Exchange service, image
// export, and reading STEP/OBJ files for their extent.
//
// FDX: Document.Export(url, options) writes the elements that the options' view shows (narrowed by its category
// filter; rooms only when ExportRooms) to the exchange on the local Data Exchange service: their data as the exchange's
// elements, in the form the Data Exchange SDK stand-in reads (top of stubs/DataExchangeSDK/DataModels.cs), and their
// boxes as the exchange's geometry file, an OBJ with one object per element. Import/Update read the elements back and
// create, or update, elements (a parameter is made again as the built-in one its schema id names, a true/false one as
// yes/no); each one keeps the exchange element's id in its URL parameter (ALL_MODEL_URL).
// The cloud URL the connector builds (".../exchange/v1/collections/{c}/exchanges?filters=attribute.exchangeFileUrn==<urn>"
// or ".../exchanges/{e}") is cut to its path and query and asked of the service found by env DATAEXCHANGE_SERVICE_URL
// (default http://127.0.0.1:5080), with the signed-in user's token (AdWebServicesBase). Per element:
// {"id":<unique id>,"name","category":<category name>,"type","family","transformation":[16, rows: basis X, Y, Z with
//  the origin as 4th column],"instanceParameters"/"typeParameters":[{"schemaId","name","value" (a yes/no one as true or
//  false),"specName":<storage>}],
//  "geometries":[{"format":"Obj"}],"box":{"min","max"}} with lengths in feet; "box" is in the element's own coordinates.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public enum FDXLogVerbosity
    {
        None = 0,
        Errors = 1,
        Warnings = 2,
        Information = 3,
        All = 4,
    }

    public enum FDXElementCreationMode
    {
        OneElementPerType,
        OneElementPerTopLevelChild,
    }

    public class FDXExportOptions
    {
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
        public bool IsIncrementalExport { get; set; }
        public FDXLogVerbosity LogVerbosity { get; set; }
        public string LogOutputPath { get; set; }
        public bool ExportRooms { get; set; }
        public string Region { get; set; }
        public ElementFilter CategoryFilter { get; set; }
    }

    public class FDXImportOptions
    {
        private string _logDirectory;

        public FDXImportOptions() { }
        public FDXImportOptions(Document document) { }

        public FDXElementCreationMode CreationMode { get; set; }
        public bool CreateLevels { get; set; }
        public string ExchangeId { get; set; }
        public Guid ExternalDataGUID { get; set; }
        public string Region { get; set; }

        public void SetLogOutputDirectory(string directory) => _logDirectory = directory;
        public string GetLogOutputDirectory() => _logDirectory;
    }

    internal static class FdxExchange
    {
        private static readonly HttpClient Http = new();

        public static bool Export(Document document, string exchangeUrl, FDXExportOptions options)
        {
            var view = document.GetElement(options.ViewId) as View ?? throw new Exceptions.ArgumentException("The export options name no view of the document.");
            var elements = new FilteredElementCollector(document, view.Id).WhereElementIsNotElementType()
                .Where(e => options.CategoryFilter == null || options.CategoryFilter.Passes(e))
                .Where(e => options.ExportRooms || e is not SpatialElement)
                .Where(e => e is not Group && e is not RevitLinkInstance)
                .ToList();
            for (int i = 0; i < elements.Count; i++) document.Application.OnProgress("Exporting to Data Exchange", i + 1, elements.Count);
            var payload = new JsonObject
            {
                ["source"] = new JsonObject { ["title"] = document.Title, ["view"] = view.Name, ["incremental"] = options.IsIncrementalExport },
                ["elements"] = new JsonArray(elements.Select(Describe).ToArray()),
            };
            var exchange = FindExchange(exchangeUrl);
            Send(HttpMethod.Put, $"{exchange}/elements", new StringContent(payload.ToJsonString(), Encoding.UTF8, "application/json")).Dispose();
            Send(HttpMethod.Put, $"{exchange}/file?name={Uri.EscapeDataString(document.Title)}.obj", new StringContent(Obj(elements), Encoding.UTF8)).Dispose();
            Log(options.LogOutputPath, $"Exported {elements.Count} elements of view '{view.Name}' to {exchange}");
            return true;
        }

        /// <summary>Creates the exchange's elements, or on update brings those made by an earlier import up to date.</summary>
        public static IList<ElementId> Import(Document document, string exchangeUrl, FDXImportOptions options, bool update)
        {
            document.AssertModifiable();
            var exchange = FindExchange(exchangeUrl);
            using var response = Send(HttpMethod.Get, $"{exchange}/elements", null);
            var payload = JsonNode.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            var key = options.ExchangeId ?? exchange;
            var existing = update
                ? document.Elements.Where(e => e.SourceId != null && e.SourceId.StartsWith(key + "/", StringComparison.Ordinal)).ToDictionary(e => e.SourceId)
                : new Dictionary<string, Element>();
            var result = new List<ElementId>();
            var items = ((JsonArray)payload?["elements"] ?? new JsonArray()).OfType<JsonObject>().ToList();
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                document.Application.OnProgress("Importing from Data Exchange", i + 1, items.Count);
                var category = document.Settings.Categories.get_Item((string)item["category"] ?? string.Empty);
                if (category == null)
                {
                    Failures.Post(document, FailureSeverity.Warning, $"Element '{item["name"]}' has a category that can't be imported and was skipped.");
                    continue;
                }

                var sourceId = key + "/" + (string)item["id"];
                if (!existing.Remove(sourceId, out var element))
                {
                    element = document.Add(new Element(document), category.BuiltInCategory);
                    element.SourceId = sourceId;
                    element.Instanced = true;
                }

                Apply(element, item);
                result.Add(element.Id);
            }

            foreach (var gone in existing.Values)
            {
                document.Delete(gone.Id);
            }

            return result;
        }

        private static JsonNode Describe(Element element)
        {
            var type = element.Document.GetElement(element.TypeId) as ElementType;
            var o = new JsonObject
            {
                ["id"] = element.UniqueId,
                ["name"] = element.Name,
                ["category"] = element.Category?.Name,
                ["type"] = type?.Name ?? string.Empty,
                ["family"] = type?.FamilyName ?? element.Category?.Name,
                ["instanceParameters"] = Parameters(element),
                ["typeParameters"] = type == null ? new JsonArray() : Parameters(type),
                ["geometries"] = new JsonArray(element.LocalMin == null ? Array.Empty<JsonNode>() : new JsonNode[] { new JsonObject { ["format"] = "Obj" } }),
            };
            if (element.Instanced)
            {
                var t = element.Placement;
                o["transformation"] = new JsonArray(t.BasisX.X, t.BasisX.Y, t.BasisX.Z, t.Origin.X, t.BasisY.X, t.BasisY.Y, t.BasisY.Z, t.Origin.Y,
                    t.BasisZ.X, t.BasisZ.Y, t.BasisZ.Z, t.Origin.Z, 0, 0, 0, 1);
            }

            var box = element.Instanced ? new BoundingBoxXYZ { Min = element.LocalMin, Max = element.LocalMax } : element.get_BoundingBox(null);
            if (box?.Min != null)
            {
                o["box"] = new JsonObject { ["min"] = Json.Point(box.Min), ["max"] = Json.Point(box.Max) };
            }

            return o;
        }

        private static JsonArray Parameters(Element element) =>
            new(element.ParameterList.Where(p => p.HasValue && p.StorageType != StorageType.ElementId && p.BuiltIn != BuiltInParameter.ALL_MODEL_URL)
                .Select(p => (JsonNode)new JsonObject
                {
                    ["schemaId"] = p.GetTypeId().TypeId, ["name"] = p.Definition.Name, ["specName"] = p.StorageType.ToString(),
                    ["value"] = p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? p.AsInteger() != 0 : p.Write()["value"]?.DeepClone(),
                }).ToArray());

        private static void Apply(Element element, JsonObject item)
        {
            element.SetName((string)item["name"]);
            element.LocalMin = Json.ToPoint(item["box"]?["min"]);
            element.LocalMax = Json.ToPoint(item["box"]?["max"]);
            element.Placement = item["transformation"] is JsonArray m && m.Count == 16
                ? new Transform(new XYZ((double)m[3], (double)m[7], (double)m[11]), new XYZ((double)m[0], (double)m[1], (double)m[2]),
                    new XYZ((double)m[4], (double)m[5], (double)m[6]), new XYZ((double)m[8], (double)m[9], (double)m[10]))
                : Transform.Identity;
            foreach (JsonObject p in (JsonArray)item["instanceParameters"] ?? new JsonArray())
            {
                var storage = Enum.TryParse<StorageType>((string)p["specName"], out var st) ? st : StorageType.String;
                var yesNo = p["value"]?.GetValueKind() is System.Text.Json.JsonValueKind.True or System.Text.Json.JsonValueKind.False;
                var schema = (string)p["schemaId"] ?? string.Empty;
                var builtIn = schema.StartsWith("parameter:") && Enum.TryParse<BuiltInParameter>(schema["parameter:".Length..], out var b) ? b : BuiltInParameter.INVALID;
                var parameter = element.LookupParameter((string)p["name"])
                    ?? element.AddParameter((string)p["name"], storage, builtIn: builtIn, dataType: yesNo ? SpecTypeId.Boolean.YesNo : null);
                parameter.RawValue = p["value"] == null ? null : storage switch
                {
                    StorageType.Integer => yesNo ? ((bool)p["value"] ? 1 : 0) : (int)p["value"],
                    StorageType.Double => (double)p["value"],
                    _ => p["value"].ToString(),
                };
            }

            var url = element.get_Parameter(BuiltInParameter.ALL_MODEL_URL) ?? element.AddParameter("URL", StorageType.String, null, true, BuiltInParameter.ALL_MODEL_URL);
            url.RawValue = (string)item["id"];
        }

        /// <summary>The elements' boxes, in model coordinates, as an OBJ file: one object of 12 triangles per element.</summary>
        private static string Obj(List<Element> elements)
        {
            var text = new StringBuilder();
            var count = 0;
            foreach (var element in elements)
            {
                var box = element.get_BoundingBox(null);
                if (box == null) continue;
                text.AppendLine("o " + element.UniqueId);
                foreach (var z in new[] { box.Min.Z, box.Max.Z })
                foreach (var (x, y) in new[] { (box.Min.X, box.Min.Y), (box.Max.X, box.Min.Y), (box.Max.X, box.Max.Y), (box.Min.X, box.Max.Y) })
                {
                    text.AppendLine(FormattableString.Invariant($"v {x} {y} {z}"));
                }

                foreach (var (a, b, c) in new[] { (1, 3, 2), (1, 4, 3), (5, 6, 7), (5, 7, 8), (1, 2, 6), (1, 6, 5), (2, 3, 7), (2, 7, 6), (3, 4, 8), (3, 8, 7), (4, 1, 5), (4, 5, 8) })
                {
                    text.AppendLine($"f {count + a} {count + b} {count + c}");
                }

                count += 8;
            }

            return text.ToString();
        }

        /// <summary>The service path of the exchange that a cloud URL names, looked up by file URN when it is a search.</summary>
        private static string FindExchange(string exchangeUrl)
        {
            var uri = new Uri(exchangeUrl);
            var path = uri.AbsolutePath;
            if (Regex.IsMatch(path, "/exchanges/[^/]+$"))
            {
                return path;
            }

            using var response = Send(HttpMethod.Get, path + uri.Query, null);
            var results = JsonNode.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult())?["results"] as JsonArray;
            var first = results?.FirstOrDefault() ?? throw new Exceptions.InvalidOperationException($"No exchange answers {exchangeUrl}.");
            return $"{Regex.Replace(path, "/exchanges$", string.Empty)}/exchanges/{(string)first["id"]}";
        }

        private static HttpResponseMessage Send(HttpMethod method, string pathAndQuery, HttpContent content)
        {
            var service = (Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');
            var request = new HttpRequestMessage(method, service + pathAndQuery) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AdWebServicesBase.GetInstance().GetOAuth2AccessToken());
            var response = Http.Send(request);
            if (!response.IsSuccessStatusCode)
            {
                var status = response.StatusCode;
                response.Dispose();
                throw new Exceptions.InvalidOperationException($"The Data Exchange service answered {(int)status} to {method} {pathAndQuery}.");
            }

            return response;
        }

        private static void Log(string path, string line)
        {
            if (!string.IsNullOrEmpty(path))
            {
                File.AppendAllLines(path, new[] { line });
            }
        }
    }

    // ----- image export -----

    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
    public enum FitDirectionType { Horizontal, Vertical }
    public enum ZoomFitType { FitToPage, Zoom }

    public class ImageExportOptions
    {
        private List<ElementId> _views = new();

        public string FilePath { get; set; }
        public ExportRange ExportRange { get; set; }
        public int Zoom { get; set; } = 50;
        public ImageFileType HLRandWFViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageResolution ImageResolution { get; set; } = ImageResolution.DPI_72;
        public FitDirectionType FitDirection { get; set; }
        public int PixelSize { get; set; } = 512;
        public ImageFileType ShadowViewsFileType { get; set; } = ImageFileType.PNG;
        public ZoomFitType ZoomType { get; set; }

        public void SetViewsAndSheets(IList<ElementId> viewIds) => _views = viewIds.ToList();
        public IList<ElementId> GetViewsAndSheets() => _views.ToList();
    }

    internal static class ImportFiles
    {
        /// <summary>"v x y z" lines of an OBJ file.</summary>
        public static List<XYZ> ReadObjPoints(string file) =>
            File.ReadLines(file).Select(l => l.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length >= 4 && p[0] == "v")
                .Select(p => new XYZ(Number(p[1]), Number(p[2]), Number(p[3]))).ToList();

        /// <summary>CARTESIAN_POINT entities of a STEP file.</summary>
        public static List<XYZ> ReadStepPoints(string file) =>
            Regex.Matches(File.ReadAllText(file), @"CARTESIAN_POINT\s*\(\s*'[^']*'\s*,\s*\(\s*([^,\)]+)\s*,\s*([^,\)]+)\s*,\s*([^,\)]+)\s*\)")
                .Select(m => new XYZ(Number(m.Groups[1].Value), Number(m.Groups[2].Value), Number(m.Groups[3].Value))).ToList();

        private static double Number(string text) => double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Writes one PNG per view: a plan of the boxes of the elements the view shows, in grey on white.</summary>
        public static void WriteImages(Document document, ImageExportOptions options)
        {
            var views = options.ExportRange == ExportRange.SetOfViews ? options.GetViewsAndSheets().Select(document.GetElement).OfType<View>().ToList()
                : new List<View> { document.ActiveView };
            var folder = Path.GetDirectoryName(Path.GetFullPath(options.FilePath));
            var stem = Path.GetFileNameWithoutExtension(options.FilePath);
            foreach (var view in views)
            {
                var boxes = new FilteredElementCollector(document, view.Id).Select(e => e.get_BoundingBox(view)).Where(b => b != null).ToList();
                var size = Math.Clamp(options.PixelSize, 16, 2048);
                // Each image draws only the elements' bounding boxes, as grey rectangles, and is
                // always written as a PNG whose height is three quarters of the clamped PixelSize.
                // Zoom, ImageResolution and both file-type options are ignored here, whereas Revit
                // renders the view itself in the file type that was chosen.
                File.WriteAllBytes(Path.Combine(folder, $"{stem} - {view.ViewType} - {view.Name}.png"), Png.Plan(boxes, size, size * 3 / 4));
            }
        }
    }

    /// <summary>A minimal PNG writer (8-bit grey, zlib-compressed rows).</summary>
    internal static class Png
    {
        public static byte[] Plan(List<BoundingBoxXYZ> boxes, int width, int height)
        {
            var pixels = new byte[height, width];
            for (var y = 0; y < height; y++) for (var x = 0; x < width; x++) pixels[y, x] = 255;
            if (boxes.Count > 0)
            {
                double minX = boxes.Min(b => b.Min.X), maxX = boxes.Max(b => b.Max.X), minY = boxes.Min(b => b.Min.Y), maxY = boxes.Max(b => b.Max.Y);
                var scale = Math.Min((width - 8) / Math.Max(maxX - minX, 1e-6), (height - 8) / Math.Max(maxY - minY, 1e-6));
                foreach (var b in boxes)
                {
                    int x0 = 4 + (int)((b.Min.X - minX) * scale), x1 = 4 + (int)((b.Max.X - minX) * scale);
                    int y0 = 4 + (int)((maxY - b.Max.Y) * scale), y1 = 4 + (int)((maxY - b.Min.Y) * scale);
                    for (var y = y0; y <= Math.Min(y1, height - 1); y++) for (var x = x0; x <= Math.Min(x1, width - 1); x++) pixels[y, x] = 96;
                }
            }

            using var raw = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                for (var y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    for (var x = 0; x < width; x++) z.WriteByte(pixels[y, x]);
                }
            }

            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bit depth; colour type 0 (grey), no interlace
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var buffer = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(buffer, data.Length);
            s.Write(buffer);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(buffer, Crc(body));
            s.Write(buffer);
        }

        private static uint Crc(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }

            return crc ^ 0xFFFFFFFFu;
        }
    }
}
