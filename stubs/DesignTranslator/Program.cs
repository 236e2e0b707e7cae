// Stands in for Autodesk.DesignTranslator.exe, Autodesk's native translation engine, which Autodesk.DesignTranslator's
// Translator.Run starts next to its own assembly with "/file <request.json>" or "/pipe <name>" (see NativeExeTransport).
// A plain stand-in: it does not translate B-rep geometry between CAD formats, tessellate, or read IFC/SAT content.
// For each producer source (for a "dx" producer: the exchange's file, fetched from the local Data Exchange service
// named by env DATAEXCHANGE_SERVICE_URL, default http://127.0.0.1:5080, at the path part of "url"):
// - reading (SourceFile.cs): OBJ (with its .mtl colours) and TTMESH (MeshIO's format) are really read; STEP is read
//   as text for its MANIFOLD_SOLID_BREP bodies, their STYLED_ITEM colours and its units; IFC, SAT/SMB and MULTI
//   specs are checked as text or bytes and count as one body;
// - writing: "obj" and "ttmesh" consumers really write the mesh (vertices, faces, normals, colours); "stp", "ifc",
//   "sat", "svf", "gltf" consumers copy a source of the same format, else write a small placeholder file naming the
//   source and holding its file info (read back as such); "dx"/"dx_update" upload the source file (an OBJ or TTMESH
//   source as TTMESH, which keeps its colours in one file) to the exchange under the request's fulfillment. Output names: <output-folder>/<source stem or exchange id><ext>, ext .obj,
//   .ttmesh (or "file-name"), .stp, .ifc, .smb (.sat when "is-binary" is false), .svf, "file-extension"; an SVF from
//   an exchange goes to <output-folder>/<id>/1/<id>.svf;
// - the answer (file-info-option): FILE_INFO_ONLY gives each source's file info and writes nothing,
//   FILE_INFO_WITH_TRANSLATION also the output's under the output path, FILE_INFO_NO neither; always
//   "_TIMING_INFO". A source that can't be read or written gives "<source>_ATFError": {"errorMessage"}, also written to
//   "log-file" and stderr; with FILE_INFO_NO (callers that read no answer) the exit code is then 2.
// "translation-cancellation-testing" keeps the translation running for "translation-timeout-period" seconds (forever
// when not positive) before it fails, so that a caller can cancel it. Other request fields are not used.
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Autodesk.GeometryUtilities.MeshAPI;
using Newtonsoft.Json.Linq;
using StandIns;

namespace DesignTranslatorStandIn;

public static class Program
{
    private static readonly HttpClient Http = new();
    private static bool failed;
    private static string logFile;

    public static int Main(string[] args)
    {
        int exitCode = NativeExeTransport.Run(args, Answer);
        return exitCode != 0 ? exitCode : failed ? 2 : 0;
    }

    private static string Answer(string requestText)
    {
        var clock = Stopwatch.StartNew();
        var request = JObject.Parse(requestText);
        var producer = (JObject)request["producer"];
        var consumer = (JObject)request["consumer"];
        string fileInfo = (string)request["file-info-option"];
        logFile = (string)request["log-file"];
        bool fromExchange = (string)producer["type"] == "dx";
        var sources = fromExchange ? new JArray(new JObject { ["name"] = producer["url"] }) : (JArray)producer["sources"];
        string timedOut = null;
        if ((bool?)request["translation-cancellation-testing"] == true)
        {
            int seconds = (int?)request["translation-timeout-period"] ?? 600;
            Log($"translation-cancellation-testing: running for {seconds} s unless cancelled");
            Thread.Sleep(seconds > 0 ? seconds * 1000 : Timeout.Infinite);
            timedOut = $"The translation did not finish within {seconds} s.";
        }

        var reply = new JObject();
        string work = Path.Combine(Path.GetTempPath(), "DesignTranslatorStandIn", Guid.NewGuid().ToString("N"));
        foreach (JObject source in sources)
        {
            string name = (string)source["name"];
            try
            {
                if (timedOut != null)
                    throw new TimeoutException(timedOut);
                string path = fromExchange ? Download(producer, Directory.CreateDirectory(work).FullName) : name;
                var model = SourceFile.Read(fromExchange ? SourceFile.FormatOf(path) : (string)producer["type"], path, producer);
                model.ApplyUnits(source, producer);
                if (fileInfo != "FILE_INFO_NO")
                    reply[name] = model.Info();
                if (fileInfo == "FILE_INFO_ONLY")
                    continue;
                string stem = fromExchange ? name.TrimEnd('/').Split('/').Last() : Path.GetFileNameWithoutExtension(name);
                string output = Write(consumer, model, path, name, stem, fromExchange, work);
                Log($"{name}: translated to {output ?? (string)consumer["url"]}");
                if (output != null && fileInfo == "FILE_INFO_WITH_TRANSLATION")
                {
                    var written = SourceFile.Read((string)consumer["type"], output, null);
                    (written.LengthUnit, written.AngleUnit) = (model.LengthUnit, model.AngleUnit);
                    reply[output] = written.Info();
                }
            }
            catch (Exception ex)
            {
                reply[name + "_ATFError"] = new JObject { ["errorMessage"] = ex.Message };
                Log($"{name}: error: {ex.Message}");
                Console.Error.WriteLine($"{name}: {ex.Message}");
                failed |= fileInfo == "FILE_INFO_NO";
            }
        }
        if (Directory.Exists(work))
            Directory.Delete(work, true);
        reply["_TIMING_INFO"] = new JObject { ["totalATFTime"] = clock.Elapsed.TotalSeconds };
        return reply.ToString();
    }

    // Writes the output of one source and gives back its path (null for an upload to an exchange).
    private static string Write(JObject consumer, Model model, string path, string name, string stem, bool fromExchange, string work)
    {
        string type = (string)consumer["type"];
        if (type is "dx" or "dx_update")
        {
            if (model.Mesh != null)
                MeshIO.WriteTo(model.Mesh, path = Path.Combine(Directory.CreateDirectory(work).FullName, stem + ".ttmesh"));
            string fulfillment = (string)consumer["fulfillment-id"];
            var content = new ByteArrayContent(File.ReadAllBytes(path));
            Exchange(HttpMethod.Put, consumer, $"/file?name={Uri.EscapeDataString(Path.GetFileName(path))}"
                + (fulfillment == null ? "" : "&fulfillment=" + Uri.EscapeDataString(fulfillment)), content).Dispose();
            return null;
        }
        string extension = type switch
        {
            "obj" => ".obj",
            "ttmesh" => ".ttmesh",
            "stp" => ".stp",
            "ifc" => ".ifc",
            "sat" => (bool?)consumer["is-binary"] == false ? ".sat" : ".smb",
            "svf" => ".svf",
            "gltf" => (string)consumer["file-extension"],
            _ => throw new NotSupportedException($"The DesignTranslator stand-in does not write '{type}' output."),
        };
        string fileName = (string)consumer["file-name"];
        string relative = type == "ttmesh" && fileName != null ? (Path.HasExtension(fileName) ? fileName : fileName + extension)
            : type == "svf" && fromExchange ? Path.Combine(stem, "1", stem + extension) : stem + extension;
        string output = Path.Combine((string)consumer["output-folder"], relative);
        Directory.CreateDirectory(Path.GetDirectoryName(output));
        if (type is "obj" or "ttmesh")
        {
            if (model.Mesh == null)
                throw new NotSupportedException($"'{name}' holds no mesh: the DesignTranslator stand-in writes {type} only from OBJ and TTMESH sources.");
            model.Mesh.WantOutputColorInfo = (bool?)consumer["want-colors-for-polygon"] ?? model.Mesh.WantOutputColorInfo;
            if (type == "obj")
                SourceFile.WriteObj(model.Mesh, output);
            else
                MeshIO.WriteTo(model.Mesh, output);
        }
        else if (model.Format == SourceFile.FormatOf(output))
            File.Copy(path, output, true);
        else
            File.WriteAllText(output, $"{SourceFile.PlaceholderHeader}: {type} output of {name}; no {type} geometry is written here.\n"
                + model.Info().ToString(Newtonsoft.Json.Formatting.None) + "\n");
        return output;
    }

    // Fetches the exchange's file into the folder and gives back its path (named as the service names it).
    private static string Download(JObject producer, string folder)
    {
        using var response = Exchange(HttpMethod.Get, producer, "/file");
        string fileName = response.Headers.TryGetValues("X-File-Name", out var names) ? names.First() : "exchange";
        string path = Path.Combine(folder, Path.GetFileName(fileName));
        using (var file = File.Create(path))
            response.Content.ReadAsStream().CopyTo(file);
        return path;
    }

    // Sends a request for the exchange at the path part of options' "url" to the local Data Exchange service.
    private static HttpResponseMessage Exchange(HttpMethod method, JObject options, string suffix, HttpContent content = null)
    {
        string service = Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL") ?? "http://127.0.0.1:5080";
        string url = service.TrimEnd('/') + new Uri((string)options["url"]).AbsolutePath.TrimEnd('/') + suffix;
        var request = new HttpRequestMessage(method, url) { Content = content };
        request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + (string)options["access-token"]);
        var response = Http.Send(request);
        if (!response.IsSuccessStatusCode)
            throw new IOException($"The Data Exchange service answered {(int)response.StatusCode} ({response.StatusCode}) to {method} {url}.");
        return response;
    }

    private static void Log(string line)
    {
        if (!string.IsNullOrEmpty(logFile))
            File.AppendAllText(logFile, line + Environment.NewLine, Encoding.UTF8);
    }
}
