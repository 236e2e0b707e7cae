using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;


namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// Defines the base component for geometry.
    /// </summary>
    public abstract class Geometry : Components.Base
    {
        /// <summary>
        /// Gets or sets the geometry data instance.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.Geometry Data
        {
            // If the stored data is of another primitive type this cast throws; null passes
            // through unchanged.
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.Geometry)base.Data;
            set => base.Data = value;
        }

        /// <summary>
        /// Simple check to make sure that the deserialized data
        /// is valid.
        /// </summary>
        public virtual void Validate() { }
    }
}
