/*
 * Abstract base for a conversion's output. The target format is copied from the ConversionSpec at
 * construction, and status and units are set only within the assembly.
 */
namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public abstract class TargetSpec
    {
        internal TargetSpec(ConversionSpec conversion, string outputDirectory)
        {
            TargetFormat = conversion.TargetFormat;
            ConversionSpec = conversion;
        }

        public ConversionStatus Status { get; internal set; }
        
        public DataFormat TargetFormat { get; internal set; }
        public Autodesk.GeometryUtilities.ConversionAPI.UnitType LengthUnits { get; internal set; }
        
        public ConversionSpec ConversionSpec { get; internal set; }
    }
}
