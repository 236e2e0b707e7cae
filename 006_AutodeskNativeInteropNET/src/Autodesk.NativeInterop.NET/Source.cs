/*
 * Holds one input source's name plus optional units, a unit-override flag and style strings, all
 * serialized by Utilities.ToJArray.
 */
namespace Autodesk.NativeInterop
{
    public class Source
    {
        public string Name { get; set; }
        public UnitType Units { get; set; }
        public bool OverrideSourceUnits { get; set; }
        public string? Style { get; set; }
        public string? SubEntStylesMap { get; set; }
        public string? PolygonIndexStylesMap { get; set; }
    }
}
