namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// A broad enum of units in the physical world.
    /// </summary>
    public enum UnitType : long
    {
        /// <summary>
        /// Represents an undefined unit.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Yotta meter
        /// </summary>
        YottaMeter = 1,

        /// <summary>
        /// Zetta meter
        /// </summary>
        ZettaMeter = 2,

        /// <summary>
        /// Exa meter
        /// </summary>
        ExaMeter = 3,

        /// <summary>
        /// Peta meter
        /// </summary>
        PetaMeter = 4,

        /// <summary>
        /// Tera meter
        /// </summary>
        TeraMeter = 5,

        /// <summary>
        /// Giga meter
        /// </summary>
        GigaMeter = 6,

        /// <summary>
        /// Mega meter
        /// </summary>
        MegaMeter = 7,

        /// <summary>
        /// Kilo meter
        /// </summary>
        KiloMeter = 8,

        /// <summary>
        /// Hecto meter
        /// </summary>
        HectoMeter = 9,

        /// <summary>
        /// Deca meter
        /// </summary>
        DecaMeter = 10,

        /// <summary>
        /// Meter
        /// </summary>
        Meter = 11,

        /// <summary>
        /// Deci meter
        /// </summary>
        DeciMeter = 12,

        /// <summary>
        /// Centi meter
        /// </summary>
        CentiMeter = 13,

        /// <summary>
        /// Milli meter
        /// </summary>
        MilliMeter = 14,

        /// <summary>
        /// Micro meter
        /// </summary>
        MicroMeter = 15,

        /// <summary>
        /// Nano meter
        /// </summary>
        NanoMeter = 16,

        /// <summary>
        /// Pico meter
        /// </summary>
        PicoMeter = 17,

        /// <summary>
        /// Femto meter
        /// </summary>
        FemtoMeter = 18,

        /// <summary>
        /// Atto meter
        /// </summary>
        AttoMeter = 19,

        /// <summary>
        /// Zepto meter
        /// </summary>
        ZeptoMeter = 20,

        /// <summary>
        /// Yocto meter
        /// </summary>
        YoctoMeter = 21,

        /// <summary>
        /// Printer point
        /// </summary>
        PrinterPoint = 22,

        /// <summary>
        /// Printer pica
        /// </summary>
        PrinterPica = 23,

        /// <summary>
        /// Nautical mile
        /// </summary>
        NauticalMile = 24,

        /// <summary>
        /// Astronomical unit
        /// </summary>
        Astronomical = 25,

        /// <summary>
        /// Light year
        /// </summary>
        Lightyears = 26,

        /// <summary>
        /// Parsec
        /// </summary>
        Parsecs = 27,

        /// <summary>
        /// Inch
        /// </summary>
        Inch = 28,

        /// <summary>
        /// Mil ( 1/1000 inch )
        /// </summary>
        Mil = 29,

        /// <summary>
        /// Micro inch
        /// </summary>
        MicroInch = 30,

        /// <summary>
        /// Foot
        /// </summary>
        Foot = 31,

        /// <summary>
        /// Yard
        /// </summary>
        Yard = 32,

        /// <summary>
        /// Mile
        /// </summary>
        Mile = 33,

        /// <summary>
        /// Radians
        /// </summary>
        Radian = 34,

        /// <summary>
        /// Degrees
        /// </summary>
        Degree = 35,

        /// <summary>
        /// Milli gram
        /// </summary>
        MilliGram = 36,

        /// <summary>
        /// Gram
        /// </summary>
        Gram = 37,

        /// <summary>
        /// Kilo gram
        /// </summary>
        KiloGram = 38,

        /// <summary>
        /// Tonnes
        /// </summary>
        Tonne = 39,

        /// <summary>
        /// Pound
        /// </summary>
        Pound = 40,

        /// <summary>
        /// Ounce
        /// </summary>
        Ounce = 41,

        /// <summary>
        /// Slug
        /// </summary>
        Slug = 42,

        /// <summary>
        /// Ton
        /// </summary>
        Ton = 43,

        /// <summary>
        /// Milli second
        /// </summary>
        MilliSecond = 44,

        /// <summary>
        /// Second
        /// </summary>
        Second = 45,

        /// <summary>
        /// Minute
        /// </summary>
        Minute = 46,

        /// <summary>
        /// Hour
        /// </summary>
        Hour = 47,

        /// <summary>
        /// Day
        /// </summary>
        Day = 48,

        /// <summary>
        /// Week
        /// </summary>
        Week = 49,

        /// <summary>
        /// Year
        /// </summary>
        Year = 50
    }
}
