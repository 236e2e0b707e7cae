// Stand-in for ForgeUnitsCLR, the units engine that ParameterService (012) registers dimensions and units in.
// Only the members ParameterServiceImpl calls; dimensions and units are kept in memory.
namespace ForgeUnitsCLR;

public enum SchemaFormat
{
    PROPERTY_SET
}

public enum UnitSystem
{
    Metric,
    Imperial
}

public class Dimension
{
    internal readonly string TypeId;

    public Dimension(string typeId, SchemaFormat schemaFormat)
    {
        TypeId = typeId;
    }
}

public class PrimitiveUnitComponent
{
    internal readonly Dimension Dimension;

    public PrimitiveUnitComponent(Dimension dimension)
    {
        Dimension = dimension;
    }
}

public class Unit
{
    internal readonly string TypeId;
    internal readonly string Name;
    internal readonly UnitSystem System;
    internal readonly PrimitiveUnitComponent Component;

    public Unit(string typeId, string name, UnitSystem unitSystem, PrimitiveUnitComponent component, SchemaFormat schemaFormat)
    {
        TypeId = typeId;
        Name = name;
        System = unitSystem;
        Component = component;
    }
}

public class UnitsEngine
{
    private readonly Dictionary<string, Dimension> _dimensions = new();
    private readonly Dictionary<string, Unit> _units = new();

    public bool isRegistered(string typeId)
    {
        return _dimensions.ContainsKey(typeId) || _units.ContainsKey(typeId);
    }

    public void registerDimension(Dimension dimension)
    {
        RefuseRegistered(dimension.TypeId, isRegistered(dimension.TypeId));
        _dimensions.Add(dimension.TypeId, dimension);
    }

    public void registerUnit(Unit unit)
    {
        RefuseRegistered(unit.TypeId, isRegistered(unit.TypeId));
        var dimensionId = unit.Component.Dimension.TypeId;
        if (!_dimensions.ContainsKey(dimensionId))
        {
            throw new InvalidOperationException($"Dimension '{dimensionId}' of unit '{unit.TypeId}' is unknown");
        }
        _units.Add(unit.TypeId, unit);
    }

    internal static void RefuseRegistered(string typeId, bool registered)
    {
        if (string.IsNullOrEmpty(typeId))
        {
            throw new ArgumentException("A type id is required");
        }
        if (registered)
        {
            throw new InvalidOperationException($"'{typeId}' is already registered");
        }
    }
}
