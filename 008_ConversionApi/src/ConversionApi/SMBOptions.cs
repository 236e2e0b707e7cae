/*
 * Holds SMB output settings. Each version enum value equals its ASM number, so casting ASM228, the
 * default, gives 228.
 */
namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class SMBOptions
    {
        public enum VersionEnum
        {
            ASM218 = 218,
            ASM219 = 219,
            ASM220 = 220,
            ASM221 = 221,
            ASM222 = 222,
            ASM223 = 223,
            ASM224 = 224,
            ASM225 = 225,
            ASM226 = 226,
            ASM227 = 227,
            ASM228 = 228,
            ASM229 = 229,
            ASM230 = 230
        }

        public VersionEnum Version { get; set; } = VersionEnum.ASM228;

        /// <summary>
        /// Defaults to true, so material style overrides the style unless the caller turns it off.
        /// </summary>
        public bool WantOverrideStyleWithMaterialStyle { get; set; } = true;
    }
}
