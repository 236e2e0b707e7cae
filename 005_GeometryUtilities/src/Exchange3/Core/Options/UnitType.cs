/*
 * Assigns explicit long codes to units of measure, grouped by kind: SI lengths, printer units,
 * navigational and astronomical distances, imperial lengths, angles, masses and times.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{ 
    public enum UnitType : long
    {
        /// <summary>
        /// Zero is NULL, so default(UnitType) and unset fields read as no unit.
        /// </summary>
        NULL = 0,
        /// <summary>
        /// SI lengths run from largest to smallest prefix, so Meter sits at 11 with larger units
        /// below it.
        /// </summary>
        YottaMeter = 1,
        ZettaMeter = 2,
        ExaMeter = 3,
        PetaMeter = 4,
        TeraMeter = 5,
        GigaMeter = 6,
        MegaMeter = 7,
        KiloMeter = 8,
        HectoMeter = 9,
        DecaMeter = 10,
        Meter = 11,
        DeciMeter = 12,
        CentiMeter = 13,
        MilliMeter = 14,
        MicroMeter = 15,
        NanoMeter = 16,
        PicoMeter = 17,
        FemtoMeter = 18,
        AttoMeter = 19,
        ZeptoMeter = 20,
        YoctoMeter = 21,

        PrinterPoint = 22,
        PrinterPica = 23,

        NauticalMile = 24,
        Astronomical = 25,
        Lightyears = 26,
        Parsecs = 27,

        Inch = 28,
        Mil = 29,
        MicroInch = 30,
        Foot = 31,
        Yard = 32,
        Mile = 33,

        Radian = 34,
        Degree = 35,

        MilliGram = 36,
        Gram = 37,
        KiloGram = 38,
        Tonne = 39,
        Pound = 40,
        Ounce = 41,
        Slug = 42,
        Ton = 43,

        MilliSecond = 44,
        Second = 45,
        Minute = 46,
        Hour = 47,
        Day = 48,
        Week = 49,
        Year = 50,
    }
}
