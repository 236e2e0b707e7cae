/*
 * Sits between Geometry and surfaces such as Plane, narrowing Data to a PrimitivesAPI.Surface; the
 * getter's as cast returns null when the base holds anything else, and Plane narrows it again with
 * new.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// A class with a value of a PrimitivesAPI.Surface.
    /// </summary>
    public abstract class Surface : Geometry
    {
        public Surface()
        { }

        #region Data

        public new PrimitivesAPI.Surface Data
        {
            get
            {
                return base.Data as PrimitivesAPI.Surface;
            }
            set
            {
                base.Data = value;
            }
        }

        #endregion
    }
}
