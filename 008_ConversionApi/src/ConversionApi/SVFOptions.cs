/*
 * Optional SVF view data, which stays null until a caller sets it.
 */
namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class SVFOptions
    {
        public float[] ViewData { get; set; }
    }
}
