using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A Sphere object.
    /// </summary>
    public class Sphere : Surface, IEquatable<Sphere>
    {
        /// <summary>
        /// The defaults are the origin, a Z axis and an X radius vector. The axis and radius are
        /// orthogonal, so a default sphere passes Validate.
        /// </summary>
        private Point3d _center = Point3d.Origin;
        /// <summary>
        /// Radius is a vector, not a scalar, and must be orthogonal to Axis.
        /// </summary>
        private Vector3d _radius = Vector3d.XAxis;
        private Vector3d _axis = Vector3d.ZAxis;

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Surface.Sphere"/> class.
        /// </summary>
        public Sphere() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Surface.Sphere"/> class with parameters.
        /// </summary>
        /// <param name="center">Center.</param>
        /// <param name="radius">Radius.</param>
        /// <param name="axis">Axis.</param>
        public Sphere(Point3d center, Vector3d radius, Vector3d axis)
        {
            // Each assignment goes through its setter. Axis is stored unitized and Radius as
            // given.
            Center = center;
            Radius = radius;
            Axis = axis;
        }

        /// <summary>
        /// Gets or sets the center point of the sphere.
        /// </summary>
        /// <value>Center.</value>
        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        /// <summary>
        /// Gets or sets the radius vector of the sphere.
        /// </summary>
        /// <value>Radius.</value>
        public Vector3d Radius
        {
            get { return _radius; }
            // The radius vector is kept as given, so its length is preserved. Null becomes the X
            // axis.
            set { _radius = value ?? Vector3d.XAxis; }
        }
        /// <summary>
        /// Gets or sets the axis.
        /// </summary>
        /// <value>Axis.</value>
        public Vector3d Axis
        {
            get { return _axis; }
            // The axis is stored as value.Unit, so (0, 0, 3) becomes (0, 0, 1). Null becomes the Z
            // axis.
            set { _axis = (value != null) ? value.Unit : Vector3d.ZAxis; }
        }

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified sphere is equal to the current sphere.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other sphere to comparae with the current sphere.</param>
        public bool Equals(Sphere other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Base ranges are compared first, then center, radius vector and axis.
            return base.Equals(other) &&
                    Center.Equals(other.Center) &&
                    Radius.Equals(other.Radius) &&
                    Axis.Equals(other.Axis);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current sphere.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to comparae with the current sphere.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as Sphere);
        }

        /// <summary>
        /// Serves as a hash function for a sphere.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Combines the same fields that Equals compares.
            return base.GetHashCode() ^
                   Center.GetHashCode() ^
                   Radius.GetHashCode() ^
                   Axis.GetHashCode();
        }

        /// <summary>
        /// Determines if the 2 specified spheres are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left sphere.</param>
        /// <param name="right">Right sphere.</param>
        public static bool operator ==(Sphere left, Sphere right)
        {
            // The `is null` test does not re-enter this operator. Two nulls are equal.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified spheres are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left sphere.</param>
        /// <param name="right">Right sphere.</param>
        public static bool operator != (Sphere left, Sphere right)
        {
            return !(left == right);
        }

        #endregion

        /// <summary>
        /// Validates the object.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            // Bad data is checked before any use of the vectors below.
            if (!Center.IsValid)
                throw new ValidateGeometryException("Sphere center point contains bad data.");
            // The radius vector must be valid and not null before the orthogonality test.
            if (!Radius.IsValid || Radius.IsNull())
                throw new ValidateGeometryException("Sphere radius vector contains bad data or is null.");
            // The axis must be valid and not null before Unitize, which needs a usable direction.
            if (!Axis.IsValid || Axis.IsNull())
                throw new ValidateGeometryException("Sphere axis vector contains bad data or is null.");
            // The setter already stores a unit axis. This step covers a stored axis that is no
            // longer unit.
            if (!Axis.IsUnit)
                Axis.Unitize();
            // Tested last, after both vectors have passed their data and null checks.
            if (!Axis.IsOrthogonalTo(Radius))
                throw new ValidateGeometryException("Sphere axis and radius vectors must be orthogonal.");
        }
    }
}
