using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// An infinite plane.
    /// </summary>
    public class Plane : Surface, IEquatable<Plane>
    {
        /// <summary>
        /// The defaults are the origin, a Z normal and an X u-axis. These are orthogonal, so a
        /// default plane passes Validate.
        /// </summary>
        private Point3d _origin = Point3d.Origin;
        private Vector3d _normal = Vector3d.ZAxis;
        private Vector3d _uAxis = Vector3d.XAxis;

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Surface.Plane"/> class.
        /// </summary>
        public Plane() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Surface.Plane"/> class with parameters.
        /// </summary>
        /// <param name="origin">Origin.</param>
        /// <param name="normal">Normal.</param>
        /// <param name="uAxis">U axis.</param>
        public Plane(Point3d origin, Vector3d normal, Vector3d uAxis)
        {
            // Each assignment goes through its setter. Normal is stored unitized and UAxis as
            // given.
            Origin = origin;
            Normal = normal;
            UAxis = uAxis;
        }

        /// <summary>
        /// Gets or sets the origin of the plane.
        /// </summary>
        /// <value>Origin of the plane.</value>
        public Point3d Origin
        {
            get { return _origin; }
            set { _origin = value ?? Point3d.Origin; }
        }

        /// <summary>
        /// Gets or sets the normal vector of the plane.
        /// </summary>
        /// <value>Normal vector.</value>
        public Vector3d Normal
        {
            get { return _normal; }
            // The normal is stored as value.Unit, so (0, 0, 5) becomes (0, 0, 1). Null becomes the
            // Z axis.
            set { _normal = (value != null) ? value.Unit : Vector3d.ZAxis; }
        }

        /// <summary>
        /// Gets or sets the u axis vector of the plane.
        /// </summary>
        /// <value>U axis vector.</value>
        public Vector3d UAxis
        {
            get { return _uAxis; }
            // The u-axis is kept as given and not unitized, unlike Normal. Null becomes the X
            // axis.
            set { _uAxis = value ?? Vector3d.XAxis; }
        }
        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified plane is equal to the current plane.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other plane to comparae with the current plane.</param>
        public bool Equals(Plane other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Base ranges are compared first, then origin, normal and u-axis.
            return base.Equals(other) &&
                    Origin.Equals(other.Origin) &&
                    Normal.Equals(other.Normal) &&
                    UAxis.Equals(other.UAxis);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current plane.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to comparae with the current plane.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as Plane);
        }

        /// <summary>
        /// Serves as a hash function for a plane.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Combines the same fields that Equals compares.
            return base.GetHashCode() ^
                   Origin.GetHashCode() ^
                   Normal.GetHashCode() ^
                   UAxis.GetHashCode();
        }
        /// <summary>
        /// Determines if the 2 specified planes are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left plane.</param>
        /// <param name="right">Right plane.</param>
        public static bool operator ==(Plane left, Plane right)
        {
            // The `is null` test does not re-enter this operator. Two nulls are equal.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified planes are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left plane.</param>
        /// <param name="right">Right plane.</param>
        public static bool operator !=(Plane left, Plane right)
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
            if (!Origin.IsValid)
                throw new ValidateGeometryException("Plane origin point contains bad data.");
            // The normal must be valid and not null before Unitize and the orthogonality test,
            // which both need a usable direction.
            if (!Normal.IsValid || Normal.IsNull())
                throw new ValidateGeometryException("Plane normal vector contains bad data or is null.");
            if (!UAxis.IsValid || UAxis.IsNull())
                throw new ValidateGeometryException("Plane U-axis vector contains bad data or is null.");
            // The setter already stores a unit vector. This step covers a stored normal that is no
            // longer unit before orthogonality is tested.
            if (!Normal.IsUnit)
                Normal.Unitize();
            // Tested last, after both vectors have passed their data and null checks.
            if (!Normal.IsOrthogonalTo(UAxis))
                throw new ValidateGeometryException("Plane normal and U-axis vectors must be orthogonal.");
        }
    }
}
