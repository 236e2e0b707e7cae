// Stand-in for the element data model of Autodesk's Data Exchange SDK (Autodesk.DataExchange.DataModels and
// .SchemaObjects.*), written from what 004 reads. The model is read from the exchange's elements on the local Data
// Exchange service (GET .../exchanges/{e}/elements), which the host's exporter writes in this form:
//   {"elements":[{"id":"<element id>", "name":.., "category":.., "type":.., "family":..,
//                 "transformation":[16 numbers, row by row, as Models.Components.Matrix],     (optional)
//                 "instanceParameters":[{"schemaId":.., "name":.., "value":<string|number|bool>, "specName":..}],
//                 "typeParameters":[...],
//                 "geometries":[{"format":"Brep|Mesh|Obj|Glb|Primitive",
//                                "renderStyle":{"name":.., "diffuseColor":[r,g,b (0-255)], "transparency":0..1}}]}]}
// The geometry of an element is its group ("o <element id>") of the exchange's geometry file, an OBJ (GET
// .../exchanges/{e}/file), downloaded once; a file of another format is every element's.
using Autodesk.DataExchange.Models.Components;
using Autodesk.DataExchange.SchemaObjects.Assets;
using Autodesk.DataExchange.SchemaObjects.Relationships;
using Newtonsoft.Json.Linq;
using OneOf;

namespace Autodesk.DataExchange.DataModels
{
    public enum GeometryFormat { Brep, Mesh, Obj, Glb, Primitive }

    public enum BrepOutputFormat { Sat, Step }

    public enum MeshOutputFormat { Obj, Glb }

    public class GeometryOutputOptions
    {
        public BrepOutputFormat BrepOutputFormat { get; set; }
        public MeshOutputFormat MeshOutputFormat { get; set; }
    }

    public abstract class ElementGeometry
    {
    }

    public class FileGeometry : ElementGeometry
    {
        public GeometryFormat Format { get; set; }
        public string FilePath { get; set; }
    }

    public interface IParameter
    {
        string SchemaId { get; }
        string Name { get; }
        string SpecName { get; }
        OneOf<string, double, long, bool> Value { get; }
    }

    internal class Parameter : IParameter
    {
        public string SchemaId { get; set; }
        public string Name { get; set; }
        public string SpecName { get; set; }
        public OneOf<string, double, long, bool> Value { get; set; }
    }

    /// <summary>An exchange's elements as they were read from the service.</summary>
    public class ExchangeData
    {
        internal ExchangeData(Core.Models.DataExchangeIdentifier identifier, JObject elements)
        {
            Identifier = identifier;
            Elements = elements;
        }

        internal Core.Models.DataExchangeIdentifier Identifier { get; }
        internal JObject Elements { get; }
    }

    public class Element
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Category { get; internal set; }
        public string Type { get; internal set; }
        public string Family { get; internal set; }
        /// <summary>The element's instance asset (a <see cref="Node"/>).</summary>
        public object Asset { get; internal set; }
        public bool HasGeometry { get; internal set; }
        public List<IParameter> InstanceParameters { get; internal set; }
        public List<IParameter> TypeParameters { get; internal set; }
        public Transformation Transformation { get; internal set; }
    }

    public class ElementDataModel
    {
        private readonly Client client;

        private ElementDataModel(Client client, ExchangeData exchangeData)
        {
            this.client = client;
            ExchangeData = exchangeData;
            var items = exchangeData?.Elements?["elements"] as JArray ?? new JArray();
            Elements = items.OfType<JObject>().Select(ReadElement).ToList();
        }

        public ExchangeData ExchangeData { get; }
        public List<Element> Elements { get; }

        /// <summary>The model of the exchange data; the root name is kept for the SDK's signature only.</summary>
        public static ElementDataModel Create(Client client, ExchangeData exchangeData, string rootName = null)
        {
            return new ElementDataModel(client, exchangeData);
        }

        /// <summary>
        /// The geometry files of the elements, as stored (no conversion to the asked formats), for each element that has
        /// geometry: its own group ("o &lt;element id&gt;") of the exchange's OBJ file, or the exchange's file of another format.
        /// </summary>
        public async Task<Dictionary<Element, List<ElementGeometry>>> GetElementGeometriesAsync(IEnumerable<Element> elements,
            CancellationToken cancellationToken = default, GeometryOutputOptions geometryOutputOptions = null)
        {
            // The SDK's own model returns each element's geometry in the Brep and mesh formats
            // that geometryOutputOptions names. This stub never reads the options, so a caller
            // asking for STEP or GLB gets the file in whatever format it was stored.
            var result = new Dictionary<Element, List<ElementGeometry>>();
            FileGeometry file = null;
            Dictionary<string, FileGeometry> groups = null;
            foreach (var element in elements)
            {
                if (element.HasGeometry && file == null)
                {
                    file = await client.DownloadGeometryFileAsync(ExchangeData.Identifier, cancellationToken);
                    groups = file.Format == GeometryFormat.Obj ? ObjGroups(file) : null;
                }
                var geometry = groups == null ? file : groups.GetValueOrDefault(element.Id);
                result[element] = element.HasGeometry && geometry != null ? new List<ElementGeometry> { geometry } : new List<ElementGeometry>();
            }
            return result;
        }

        /// <summary>The OBJ file's groups, each written to a file of its own (named by the group) with its faces numbered from its first vertex.</summary>
        private static Dictionary<string, FileGeometry> ObjGroups(FileGeometry file)
        {
            var groups = new Dictionary<string, List<string>>();
            List<string> group = null;
            int vertices = 0, first = 0;
            foreach (var line in File.ReadLines(file.FilePath))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1 && words[0] == "o")
                {
                    groups[string.Join(' ', words.Skip(1))] = group = new List<string> { line };
                    first = vertices;
                }
                else if (words.Length > 1 && words[0] == "f")
                {
                    group?.Add("f " + string.Join(' ', words.Skip(1).Select(index => int.Parse(index) - first)));
                }
                else
                {
                    group?.Add(line);
                    vertices += words.Length > 0 && words[0] == "v" ? 1 : 0;
                }
            }

            return groups.ToDictionary(g => g.Key, g =>
            {
                var path = Path.Combine(Path.GetDirectoryName(file.FilePath), g.Key + ".obj");
                File.WriteAllLines(path, g.Value);
                return new FileGeometry { Format = GeometryFormat.Obj, FilePath = path };
            });
        }

        private static Element ReadElement(JObject item)
        {
            var id = (string)item["id"];
            var instance = new InstanceAsset(id);
            var design = new DesignAsset(id + "/design");
            instance.Add(new AggregationRelationship(), design);
            var geometries = item["geometries"] as JArray ?? new JArray();
            int index = 0;
            foreach (var geometry in geometries.OfType<JObject>())
            {
                var format = Enum.TryParse((string)geometry["format"], true, out GeometryFormat f) ? f : GeometryFormat.Mesh;
                var asset = new GeometryAsset($"{id}/geometry/{index++}", format);
                design.Add(new ContainmentRelationship(), asset);
                if (geometry["renderStyle"] is JObject style)
                {
                    var color = style["diffuseColor"] as JArray;
                    asset.Add(new ContainmentRelationship(), new RenderStyleAsset(asset.Id + "/style")
                    {
                        Name = (string)style["name"],
                        DiffuseColor = new RenderColor { Red = (int?)color?[0] ?? 0, Green = (int?)color?[1] ?? 0, Blue = (int?)color?[2] ?? 0 },
                        Transparency = new RenderValue { Value = (double?)style["transparency"] ?? 0 }
                    });
                }
            }

            var transformation = new Transformation();
            if (item["transformation"] is JArray m && m.Count == 16)
            {
                var matrix = transformation.Matrix;
                var cells = m.Select(v => (double)v).ToArray();
                (matrix.M11, matrix.M12, matrix.M13, matrix.M14) = (cells[0], cells[1], cells[2], cells[3]);
                (matrix.M21, matrix.M22, matrix.M23, matrix.M24) = (cells[4], cells[5], cells[6], cells[7]);
                (matrix.M31, matrix.M32, matrix.M33, matrix.M34) = (cells[8], cells[9], cells[10], cells[11]);
                (matrix.M41, matrix.M42, matrix.M43, matrix.M44) = (cells[12], cells[13], cells[14], cells[15]);
            }

            return new Element
            {
                Id = id,
                Name = (string)item["name"],
                Category = (string)item["category"],
                Type = (string)item["type"],
                Family = (string)item["family"],
                Asset = instance,
                HasGeometry = geometries.Count > 0,
                InstanceParameters = ReadParameters(item["instanceParameters"]),
                TypeParameters = ReadParameters(item["typeParameters"]),
                Transformation = transformation
            };
        }

        private static List<IParameter> ReadParameters(JToken parameters)
        {
            return (parameters as JArray ?? new JArray()).OfType<JObject>().Select(p => (IParameter)new Parameter
            {
                SchemaId = (string)p["schemaId"],
                Name = (string)p["name"],
                SpecName = (string)p["specName"],
                Value = p["value"]?.Type switch
                {
                    JTokenType.Float => (double)p["value"],
                    JTokenType.Integer => (long)p["value"],
                    JTokenType.Boolean => (bool)p["value"],
                    _ => (string)p["value"]
                }
            }).ToList();
        }
    }
}

namespace Autodesk.DataExchange.SchemaObjects.Relationships
{
    public abstract class Relationship
    {
    }

    public class ContainmentRelationship : Relationship
    {
    }

    public class AggregationRelationship : Relationship
    {
    }

    public class MetadataRelationship : Relationship
    {
    }
}

namespace Autodesk.DataExchange.SchemaObjects.Assets
{
    /// <summary>A child of a node and the relationship that joins them.</summary>
    public class NodeRelationship
    {
        public Relationship Relationship { get; internal set; }
        public Node Node { get; internal set; }
    }

    /// <summary>A node of an exchange's asset graph.</summary>
    public abstract class Node
    {
        protected Node(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public List<NodeRelationship> ChildNodes { get; } = new List<NodeRelationship>();
        public List<Node> Parent { get; } = new List<Node>();

        public IEnumerable<T> GetChildrenByType<T>() where T : Node
        {
            return ChildNodes.Select(child => child.Node).OfType<T>();
        }

        internal void Add(Relationship relationship, Node child)
        {
            ChildNodes.Add(new NodeRelationship { Relationship = relationship, Node = child });
            child.Parent.Add(this);
        }
    }

    public class InstanceAsset : Node
    {
        public InstanceAsset(string id) : base(id) { }
    }

    public class DesignAsset : Node
    {
        public DesignAsset(string id) : base(id) { }
    }

    public class GeometryAsset : Node
    {
        public GeometryAsset(string id, DataModels.GeometryFormat format) : base(id)
        {
            Geometry = new GeometryComponent { Geometry = new GeometryDefinition { GeometryFormat = format } };
        }

        public GeometryComponent Geometry { get; }
    }

    public class GeometryComponent
    {
        public GeometryDefinition Geometry { get; internal set; }
    }

    public class GeometryDefinition
    {
        public DataModels.GeometryFormat GeometryFormat { get; internal set; }
    }

    public class RenderStyleAsset : Node
    {
        public RenderStyleAsset(string id) : base(id) { }

        public string Name { get; internal set; }
        public RenderColor DiffuseColor { get; internal set; }
        public RenderValue Transparency { get; internal set; }
    }

    public class RenderColor
    {
        public int Red { get; internal set; }
        public int Green { get; internal set; }
        public int Blue { get; internal set; }
    }

    public class RenderValue
    {
        public double Value { get; internal set; }
    }
}
