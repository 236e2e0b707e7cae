/*
 * Groups one settings object per output format (IFC, TTMESH, SMB, STEP, SVF, MULTISOURCE,
 * Exchange). Each is created with the Options instance and exposed without a setter, so callers
 * change a format's settings through the nested object rather than replacing it.
 */
namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class Options
    {
        public IFCOptions IFC { get; } = new IFCOptions();

        public TTMESHOptions TTMESH { get; } = new TTMESHOptions();

        public SMBOptions SMB { get; } = new SMBOptions();

        public STEPOptions STEP { get; } = new STEPOptions();

        public SVFOptions SVF { get; } = new SVFOptions();
        public MULTISOURCEOptions MULTISOURCE { get; } = new MULTISOURCEOptions();
        public ExchangeOptions Exchange { get; } = new ExchangeOptions();
    }
}
