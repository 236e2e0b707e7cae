// Stand-in for Autodesk Revit's API: extensible storage (Autodesk.Revit.DB.ExtensibleStorage) and shared parameters with
// their bindings (Autodesk.Revit.DB). Schemas live for the session, as in the host; entity values are kept on the
// element as text, so they are saved with the document and undone with it.
using System.Collections;
using System.Globalization;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registry = new();
        internal readonly Dictionary<string, Type> Fields;

        internal Schema(Guid guid, string name, Dictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            Fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (Registry)
            {
                return Registry.TryGetValue(guid, out var schema) ? schema : null;
            }
        }

        public static IList<Schema> ListSchemas()
        {
            lock (Registry)
            {
                return Registry.Values.ToList();
            }
        }

        internal static Schema Register(Schema schema)
        {
            lock (Registry)
            {
                if (Registry.ContainsKey(schema.GUID))
                {
                    throw new Exceptions.InvalidOperationException($"A schema with GUID {schema.GUID} already exists.");
                }

                Registry[schema.GUID] = schema;
                return schema;
            }
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Type> _fields = new();
        private string _name;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name)
        {
            _name = name;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            // Only six field types are accepted here; Revit's simple fields also take other types,
            // such as XYZ, UV, short and float.
            if (!Entity.Convertible.Contains(fieldType))
            {
                throw new Exceptions.ArgumentException($"Fields of type {fieldType} are not supported.");
            }

            _fields[fieldName] = fieldType;
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(new Schema(_guid, _name, new Dictionary<string, Type>(_fields)));
    }

    /// <summary>
    /// Has no methods here; Revit's FieldBuilder also sets, among other things, a field's
    /// documentation and units.
    /// </summary>
    public class FieldBuilder
    {
        internal FieldBuilder() { }
    }

    /// <summary>Values of a schema's fields. An entity made without a schema is not valid.</summary>
    public class Entity
    {
        internal static readonly Type[] Convertible = { typeof(string), typeof(Guid), typeof(int), typeof(double), typeof(bool), typeof(ElementId) };

        public Entity() { }

        public Entity(Schema schema) : this(schema, new Dictionary<string, string>()) { }

        internal Entity(Schema schema, Dictionary<string, string> values)
        {
            Schema = schema;
            Values = new Dictionary<string, string>(values);
        }

        public Schema Schema { get; }
        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
        internal Dictionary<string, string> Values { get; } = new();

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            CheckField(fieldName, typeof(T));
            if (!Values.TryGetValue(fieldName, out var text))
            {
                // An unset ElementId field gives null here, because default is used; Revit gives
                // ElementId.InvalidElementId. An unset string gives an empty string and an unset
                // value type gives its default.
                return typeof(T) == typeof(string) ? (T)(object)string.Empty : default;
            }

            object value = typeof(T) == typeof(string) ? text
                : typeof(T) == typeof(Guid) ? Guid.Parse(text)
                : typeof(T) == typeof(ElementId) ? new ElementId(long.Parse(text, CultureInfo.InvariantCulture))
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return (T)value;
        }

        public void Set<T>(string fieldName, T value)
        {
            CheckField(fieldName, typeof(T));
            Values[fieldName] = value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
        }

        private void CheckField(string fieldName, Type type)
        {
            if (Schema == null)
            {
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            }

            if (!Schema.Fields.TryGetValue(fieldName, out var fieldType) || fieldType != type)
            {
                throw new Exceptions.ArgumentException($"The schema has no field '{fieldName}' of type {type.Name}.");
            }
        }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A shared parameter file: lines "group|name|spec" (the stand-in's own layout).</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal IEnumerable<string[]> Lines() =>
            File.ReadAllLines(Filename).Select(l => l.Split('|')).Where(p => p.Length == 3);
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        internal DefinitionGroups(DefinitionFile file) { _file = file; }

        public DefinitionGroup this[string name] => this.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            File.AppendAllLines(_file.Filename, new[] { name + "||" });
            return new DefinitionGroup(_file, name);
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() =>
            _file.Lines().Select(p => p[0]).Distinct().Select(n => new DefinitionGroup(_file, n)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, name);
        }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile _file;
        private readonly string _group;

        internal Definitions(DefinitionFile file, string group)
        {
            _file = file;
            _group = group;
        }

        public Definition this[string name] => this.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (this[options.Name] != null)
            {
                throw new Exceptions.ArgumentException($"A definition named '{options.Name}' already exists.");
            }

            File.AppendAllLines(_file.Filename, new[] { $"{_group}|{options.Name}|{options.Type.TypeId}" });
            return new ExternalDefinition(options.Name, options.Type);
        }

        public IEnumerator<Definition> GetEnumerator() =>
            _file.Lines().Where(p => p[0] == _group && p[1].Length > 0).Select(p => (Definition)new ExternalDefinition(p[1], new ForgeTypeId(p[2]))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId type) : base(name, type) { }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ForgeTypeId Type { get; }
    }

    public abstract class Binding
    {
        internal Binding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public class InstanceBinding : Binding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : Binding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The shared parameters bound to a document's categories: each bound element gets the parameter.</summary>
    public class BindingMap
    {
        private readonly Document _document;
        internal BindingMap(Document document) { _document = document; }

        public bool Insert(Definition definition, Binding binding) => Insert(definition, binding, null);

        /// <summary>
        /// The parameter group argument is ignored here, while Revit files the parameter under that
        /// group. An existing binding is found by definition name alone, so a second definition
        /// with the same name gives false.
        /// </summary>
        public bool Insert(Definition definition, Binding binding, object parameterGroup)
        {
            _document.AssertModifiable();
            if (_document.Bindings.Any(b => b.definition.Name == definition.Name))
            {
                return false;
            }

            _document.Bindings.Add((definition, binding));
            foreach (var element in _document.Elements.ToList())
            {
                AddBoundParameter(element, definition, binding);
            }

            return true;
        }

        public bool Remove(Definition definition)
        {
            _document.AssertModifiable();
            if (_document.Bindings.RemoveAll(b => b.definition.Name == definition.Name) == 0)
            {
                return false;
            }

            foreach (var element in _document.Elements)
            {
                element.ParameterList.RemoveAll(p => p.Definition.Name == definition.Name);
            }

            return true;
        }

        public bool Contains(Definition definition) => _document.Bindings.Any(b => b.definition.Name == definition.Name);

        internal static void AddBoundParameter(Element element, Definition definition, Binding binding)
        {
            var matches = binding is TypeBinding ? element is ElementType : element is not ElementType;
            if (!matches || element.Category == null || !binding.Categories.Contains(element.Category) || element.LookupParameter(definition.Name) != null)
            {
                return;
            }

            var type = definition.GetDataType();
            var storage = type == SpecTypeId.String.Text ? StorageType.String
                : type == SpecTypeId.Int.Integer || type == SpecTypeId.Boolean.YesNo ? StorageType.Integer
                : StorageType.Double;
            element.AddParameter(definition.Name, storage, dataType: type);
        }
    }
}
