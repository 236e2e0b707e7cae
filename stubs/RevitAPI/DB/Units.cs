// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB): units. Lengths are kept internally in feet, as the connector
// expects; a document shows lengths in one display unit (feet unless its file says otherwise). The type ids are the
// stand-in's own, but for integer and yes/no specs, which take the form "<namespace>:spec.<kind>-<version>" that the
// connector's ExchangeValidator reads.
namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("spec:length");
        public static ForgeTypeId Number => new ForgeTypeId("spec:number");

        public static class String
        {
            public static ForgeTypeId Text => new ForgeTypeId("spec:string.text");
        }

        public static class Int
        {
            public static ForgeTypeId Integer => new ForgeTypeId("autodesk.spec:spec.int64-1.0.0");
        }

        public static class Boolean
        {
            public static ForgeTypeId YesNo => new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet => new ForgeTypeId("unit:feet");
        public static ForgeTypeId Inches => new ForgeTypeId("unit:inches");
        public static ForgeTypeId Meters => new ForgeTypeId("unit:meters");
        public static ForgeTypeId Centimeters => new ForgeTypeId("unit:centimeters");
        public static ForgeTypeId Millimeters => new ForgeTypeId("unit:millimeters");

        /// <summary>Length units: label and size in feet.</summary>
        internal static readonly Dictionary<string, (string label, double feet)> Lengths = new()
        {
            ["unit:feet"] = ("Feet", 1),
            ["unit:inches"] = ("Inches", 1 / 12.0),
            ["unit:meters"] = ("Meters", 1 / 0.3048),
            ["unit:centimeters"] = ("Centimeters", 1 / 30.48),
            ["unit:millimeters"] = ("Millimeters", 1 / 304.8),
        };

        internal static (string label, double feet) Length(ForgeTypeId unit) =>
            Lengths.TryGetValue(unit.TypeId, out var l) ? l : throw new Exceptions.ArgumentException($"'{unit.TypeId}' is not a length unit.");
    }

    public class FormatOptions
    {
        private readonly ForgeTypeId _unit;
        public FormatOptions(ForgeTypeId unitTypeId) { _unit = unitTypeId; }
        public ForgeTypeId GetUnitTypeId() => _unit;
    }

    /// <summary>A document's display units: length only (other specs are shown as they are stored).</summary>
    public class Units
    {
        private ForgeTypeId _length = UnitTypeId.Feet;

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            specTypeId == SpecTypeId.Length ? new FormatOptions(_length) : new FormatOptions(new ForgeTypeId(string.Empty));

        internal void SetLengthUnit(ForgeTypeId unit)
        {
            UnitTypeId.Length(unit);
            _length = unit;
        }
    }

    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitTypeId.Length(unitTypeId).feet;

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitTypeId.Length(unitTypeId).feet;
    }

    public static class LabelUtils
    {
        public static string GetLabelForUnit(ForgeTypeId unitTypeId) => UnitTypeId.Length(unitTypeId).label;
    }
}
