using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// Represents a Vertex, which is a point on the boundary of the b-rep.
    /// In a wireframe model, a Vertex is a point with associated position, 
    /// while for the B-rep.
    /// </summary>
    public class Vertex : TopologicalEntity
    {
        private Point3d _position = Point3d.Origin;

        /// <summary>
        /// This assigns through the setter, so a null position becomes the origin here too.
        /// </summary>
        internal Vertex(Point3d position) { Position = position; }

        /// <summary>
        /// Gets/Sets the position of the Vertex.
        /// </summary>
        public Point3d Position
        {
            get => _position;
            // A null value is stored as the origin, so Position never returns null.
            set => _position = value ?? Point3d.Origin;
        }
    }
}
