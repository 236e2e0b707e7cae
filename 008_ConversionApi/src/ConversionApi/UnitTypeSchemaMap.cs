/*
 * Maps UnitType values to schema strings and back. Most units map to versioned schema identifiers,
 * while the rest map to plain names. Undefined maps to "NULL".
 */
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.ConversionAPI 
{
    internal static class UnitTypeSchemaMap
    {
        /// <summary>
        /// Units missing from this table also come back as "NULL" from ToStringRepresentation.
        /// </summary>
        private static readonly Dictionary<UnitType, string> unitTypeToschemaMap = new Dictionary<UnitType, string>()
        {
            {UnitType.Undefined, "NULL"}, {UnitType.YottaMeter, "YottaMeter" }, {UnitType.ZettaMeter, "ZettaMeter"},
            {UnitType.ExaMeter, "ExaMeter" }, {UnitType.PetaMeter, "PetaMeter"},
            {UnitType.TeraMeter, "TeraMeter" }, {UnitType.GigaMeter, "GigaMeter"},
            {UnitType.MegaMeter, "MegaMeter"} , {UnitType.KiloMeter, "autodesk.unit.unit:kilometers-1.0.1"}, {UnitType.HectoMeter, "autodesk.unit.unit:hectometers-1.0.1"},
            {UnitType.DecaMeter, "DecaMeter"}, {UnitType.Meter, "autodesk.unit.unit:meters-1.0.0"}, {UnitType.DeciMeter, "autodesk.unit.unit:decimeters-1.0.1"},
            {UnitType.CentiMeter, "autodesk.unit.unit:centimeters-1.0.1"}, {UnitType.MilliMeter, "autodesk.unit.unit:millimeters-1.0.1"}, {UnitType.MicroMeter, "MicroMeter"},
            {UnitType.NanoMeter, "autodesk.unit.unit:nanometers-1.0.0"}, {UnitType.PicoMeter, "PicoMeter"}, {UnitType.FemtoMeter, "FemtoMeter"},
            {UnitType.AttoMeter, "AttoMeter"}, {UnitType.ZeptoMeter, "ZeptoMeter"}, {UnitType.YoctoMeter, "YoctoMeter"},
            {UnitType.PrinterPoint, "PrinterPoint"}, {UnitType.PrinterPica, "PrinterPica"},
            {UnitType.NauticalMile, "autodesk.unit.unit:nauticalMiles-1.0.0"}, {UnitType.Astronomical, "Astronomical"}, {UnitType.Lightyears, "Lightyears"}, {UnitType.Parsecs, "Parsecs"},
            {UnitType.Inch, "autodesk.unit.unit:inches-1.0.1"}, {UnitType.Mil, "Mil"}, {UnitType.MicroInch, "autodesk.unit.unit:microinches-1.0.0"},
            {UnitType.Foot, "autodesk.unit.unit:feet-1.0.1"}, {UnitType.Yard, "Yard"}, {UnitType.Mile, "autodesk.unit.unit:miles-1.0.1"},
            {UnitType.Radian, "autodesk.unit.unit:radians-1.0.0"}, {UnitType.Degree, "autodesk.unit.unit:degrees-1.0.1"},
            {UnitType.MilliGram, "autodesk.unit.unit:milligrams-1.0.1"}, {UnitType.Gram, "autodesk.unit.unit:grams-1.0.1"}, {UnitType.KiloGram, "autodesk.unit.unit:kilograms-1.0.0"},
            {UnitType.Tonne, "autodesk.unit.unit:tonnes-1.0.1"}, {UnitType.Pound, "autodesk.unit.unit:poundsMass-1.0.1"}, {UnitType.Ounce, "autodesk.unit.unit:ouncesMass-1.0.0"},
            {UnitType.Slug, "autodesk.unit.unit:slugs-1.0.0"}, {UnitType.Ton, "Ton"},
            {UnitType.MilliSecond, "autodesk.unit.unit:milliseconds-1.0.1"}, {UnitType.Second, "autodesk.unit.unit:seconds-1.0.0"}, {UnitType.Minute, "autodesk.unit.unit:minutes-1.0.1"},
            {UnitType.Hour, "autodesk.unit.unit:hours-1.0.1"}, {UnitType.Day, "Day"}, {UnitType.Week, "Week"}, {UnitType.Year, "Year"},
          
        };

        /// <summary>
        /// An unmapped unit returns "NULL", the same string as Undefined. For example, Meter
        /// returns "autodesk.unit.unit:meters-1.0.0".
        /// </summary>
        internal static string ToStringRepresentation(UnitType unitTypeEnum)
        {
            string stringType = "NULL";
            if (!unitTypeToschemaMap.TryGetValue(unitTypeEnum, out _))
            {
                return stringType;
            }

            return unitTypeToschemaMap[unitTypeEnum];
        }

        /// <summary>
        /// Scans the table linearly and returns the first entry whose value matches exactly, with
        /// case-sensitive comparison. An unknown or null string returns Undefined, and "NULL" also
        /// gives Undefined. For example, "autodesk.unit.unit:feet-1.0.1" returns Foot, so a mapped
        /// unit survives a round trip through both methods.
        /// </summary>
        public static UnitType FromStringRepresentation(string unitTypeString)
        {
            foreach (var item in unitTypeToschemaMap)
            {
                if (item.Value == unitTypeString)
                {
                    return item.Key;
                }
            }

            return UnitType.Undefined;
        }
    }
}
