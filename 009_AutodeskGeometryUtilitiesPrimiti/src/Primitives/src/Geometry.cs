/*
 * Abstract base whose Validate does nothing until a subclass overrides it.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    public abstract class Geometry : Base
    {
        public virtual void Validate()
        {
        }

        protected Geometry()
        {
        }
    }
}
