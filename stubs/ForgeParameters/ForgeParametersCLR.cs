// Stand-in for ForgeParametersCLR, the parameters engine behind ParameterService (012).
// Only the members ParameterServiceImpl calls: specs, taxa (groups, disciplines) and parameters are kept in memory
// beside a ForgeUnitsCLR.UnitsEngine, and getSchema builds a parameter's schema JSON from what was registered.
using System.Text.Json;
using System.Text.Json.Serialization;
using ForgeUnitsCLR;

namespace ForgeParametersCLR;

public enum LegacyPrimitiveType
{
    Boolean,
    Integer,
    String,
    Measurable
}

public enum Context
{
    Unknown
}

public class ValueType
{
    internal readonly LegacyPrimitiveType PrimitiveType;

    public ValueType(LegacyPrimitiveType primitiveType)
    {
        PrimitiveType = primitiveType;
    }
}

public class Taxon
{
    internal readonly string TypeId;
    internal readonly string Name;

    public Taxon(string typeId, string name, SchemaFormat schemaFormat)
    {
        TypeId = typeId;
        Name = name;
    }
}

public class Measurable
{
    internal readonly List<Unit> ApplicableUnits;
    internal readonly Unit StorageUnit;

    public Measurable(List<Unit> applicableUnits, Unit storageUnit)
    {
        ApplicableUnits = applicableUnits;
        StorageUnit = storageUnit;
    }
}

public class Spec
{
    internal readonly string TypeId;
    internal readonly string Name;
    internal readonly ValueType ValueType;
    internal readonly Measurable Measurable;
    internal readonly Taxon Discipline;

    public Spec(string typeId, string name, ValueType valueType, Measurable measurable, SchemaFormat schemaFormat,
        Taxon discipline, Context context)
    {
        TypeId = typeId;
        Name = name;
        ValueType = valueType;
        Measurable = measurable;
        Discipline = discipline;
    }
}

public class StringRange
{
}

public class IntRange
{
    internal readonly bool HasMin;
    internal readonly long Min;
    internal readonly bool HasMax;
    internal readonly long Max;

    public IntRange(bool hasMin, long min, bool hasMax, long max, SchemaFormat schemaFormat)
    {
        HasMin = hasMin;
        Min = min;
        HasMax = hasMax;
        Max = max;
    }
}

public class FloatRange
{
    internal readonly bool HasMin;
    internal readonly double Min;
    internal readonly bool HasMax;
    internal readonly double Max;

    public FloatRange(bool hasMin, double min, bool hasMax, double max, SchemaFormat schemaFormat)
    {
        HasMin = hasMin;
        Min = min;
        HasMax = hasMax;
        Max = max;
    }
}

public class Parameter
{
    internal readonly string SchemaId;
    internal readonly string Name;
    internal readonly Spec Spec;
    internal readonly object Range;
    internal readonly Taxon Group;
    internal readonly string Description;
    internal readonly string SampleText;
    internal readonly bool ReadOnly;

    public Parameter(string schemaId, string name, Spec spec, Taxon group, string description, string sampleText,
        bool readOnly) : this(schemaId, name, spec, (object)null, group, description, sampleText, readOnly)
    {
    }

    public Parameter(string schemaId, string name, Spec spec, StringRange range, Taxon group, string description,
        string sampleText, bool readOnly) : this(schemaId, name, spec, (object)range, group, description, sampleText, readOnly)
    {
    }

    public Parameter(string schemaId, string name, Spec spec, IntRange range, Taxon group, string description,
        string sampleText, bool readOnly) : this(schemaId, name, spec, (object)range, group, description, sampleText, readOnly)
    {
    }

    public Parameter(string schemaId, string name, Spec spec, FloatRange range, Taxon group, string description,
        string sampleText, bool readOnly) : this(schemaId, name, spec, (object)range, group, description, sampleText, readOnly)
    {
    }

    private Parameter(string schemaId, string name, Spec spec, object range, Taxon group, string description,
        string sampleText, bool readOnly)
    {
        SchemaId = schemaId;
        Name = name;
        Spec = spec;
        Range = range;
        Group = group;
        Description = description;
        SampleText = sampleText;
        ReadOnly = readOnly;
    }
}

public class ParametersEngine
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly UnitsEngine _unitsEngine = new();
    private readonly Dictionary<string, Spec> _specs = new();
    private readonly Dictionary<string, Taxon> _groups = new();
    private readonly Dictionary<string, Taxon> _disciplines = new();
    private readonly Dictionary<string, Parameter> _parameters = new();

    public UnitsEngine getUnitsEngine()
    {
        return _unitsEngine;
    }

    public bool isRegistered(string typeId)
    {
        return _specs.ContainsKey(typeId) || _groups.ContainsKey(typeId) || _disciplines.ContainsKey(typeId)
            || _parameters.ContainsKey(typeId) || _unitsEngine.isRegistered(typeId);
    }

    public void registerSpec(Spec spec)
    {
        Register(_specs, spec.TypeId, spec);
    }

    public void registerGroup(Taxon group)
    {
        Register(_groups, group.TypeId, group);
    }

    public void registerDiscipline(Taxon discipline)
    {
        Register(_disciplines, discipline.TypeId, discipline);
    }

    public void registerParameter(Parameter parameter)
    {
        if (!_specs.ContainsKey(parameter.Spec.TypeId))
        {
            throw new InvalidOperationException($"Spec '{parameter.Spec.TypeId}' is not registered");
        }
        var measurable = _specs[parameter.Spec.TypeId].Measurable;
        var missingUnit = measurable?.ApplicableUnits.Append(measurable.StorageUnit)
            .FirstOrDefault(unit => !_unitsEngine.isRegistered(unit.TypeId));
        if (missingUnit != null)
        {
            throw new InvalidOperationException($"Unit '{missingUnit.TypeId}' is not registered");
        }
        if (parameter.Group != null && !_groups.ContainsKey(parameter.Group.TypeId))
        {
            throw new InvalidOperationException($"Group '{parameter.Group.TypeId}' is not registered");
        }
        Register(_parameters, parameter.SchemaId, parameter);
    }

    public string getSchema(string schemaId)
    {
        if (!_parameters.TryGetValue(schemaId, out var parameter))
        {
            return null;
        }
        var spec = _specs[parameter.Spec.TypeId];
        var schema = new
        {
            id = parameter.SchemaId,
            name = parameter.Name,
            description = parameter.Description,
            sampleText = parameter.SampleText,
            readOnly = parameter.ReadOnly,
            spec = new
            {
                id = spec.TypeId,
                name = spec.Name,
                type = spec.ValueType.PrimitiveType.ToString(),
                discipline = TaxonJson(spec.Discipline),
                storageUnit = UnitJson(spec.Measurable?.StorageUnit),
                applicableUnits = spec.Measurable?.ApplicableUnits.Select(UnitJson)
            },
            group = TaxonJson(parameter.Group),
            range = parameter.Range switch
            {
                IntRange r => new { minimum = r.HasMin ? r.Min : (long?)null, maximum = r.HasMax ? r.Max : (long?)null },
                FloatRange r => (object)new { minimum = r.HasMin ? r.Min : (double?)null, maximum = r.HasMax ? r.Max : (double?)null },
                StringRange => new { },
                _ => null
            }
        };
        return JsonSerializer.Serialize(schema, JsonOptions);
    }

    private void Register<T>(Dictionary<string, T> registry, string typeId, T item)
    {
        UnitsEngine.RefuseRegistered(typeId, isRegistered(typeId));
        registry.Add(typeId, item);
    }

    private static object TaxonJson(Taxon taxon)
    {
        return taxon == null ? null : new { id = taxon.TypeId, name = taxon.Name };
    }

    private static object UnitJson(Unit unit)
    {
        return unit == null
            ? null
            : new { id = unit.TypeId, name = unit.Name, system = unit.System.ToString(), dimension = unit.Component.Dimension.TypeId };
    }
}
