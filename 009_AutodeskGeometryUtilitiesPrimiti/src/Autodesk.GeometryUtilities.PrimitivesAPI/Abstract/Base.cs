namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Top-most base class for all data structures defined by this API. </summary>
    public abstract class Base
    {
        /// <summary>
        /// Protected so that only derived geometry and data types can create instances.
        /// </summary>
        protected Base()
        {
        }
    }
}
