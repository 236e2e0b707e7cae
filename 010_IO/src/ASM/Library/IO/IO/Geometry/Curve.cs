namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// Parent class for all geometric curves.
    /// </summary>
    public abstract class Curve : Geometry
    {
        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        public Curve()
        {
        }

        /// <summary>
        /// The associated <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.Curve"/> object.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.Curve Data
        {
            // This is a typed view of the base data. The cast throws InvalidCastException when the
            // base holds a primitive that is not a curve.
            get { return (Autodesk.GeometryUtilities.PrimitivesAPI.Curve)base.Data; }
            set { base.Data = value; }
        }
    }
}
