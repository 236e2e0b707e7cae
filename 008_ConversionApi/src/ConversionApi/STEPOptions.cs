/*
 * Holds STEP export settings. The protocol values equal their AP numbers, for example (int)AP242
 * is 242.
 */
namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class STEPOptions
    {
        public bool FlattenAssembly { get; set; } = false;

        public enum ProtocolEnum { AP203=203, AP214=214, AP242=242 };

        public ProtocolEnum Protocol { get; set; } = ProtocolEnum.AP214;

        public double Tolerance { get; set; } = 0.001;
    }
}
