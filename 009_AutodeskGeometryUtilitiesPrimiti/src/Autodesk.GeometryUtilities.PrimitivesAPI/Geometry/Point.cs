using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A object representing a geometry point in 3D space.
    /// </summary>
    public class Point : Geometry, IEquatable<Point>
    {
        /// <summary>
        /// Never null: the setter substitutes a new Point3d.
        /// </summary>
        private Point3d _position = new Point3d();

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Point"/> class.
        /// </summary>
        public Point() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Point"/> class with parameters.
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        public Point(double x, double y, double z)
        {
            // Goes through the Position setter, so the null handling applies.
            Position = new Point3d(x, y, z);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Point"/> class with parameters.
        /// </summary>
        /// <param name="position">Position.</param>
        public Point(Point3d position)
        {
            // A null position becomes a default Point3d via the setter.
            Position = position;
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>Position.</value>
        public Point3d Position
        {
            get { return _position; }
            // Null becomes a fresh default Point3d, so Position is never null.
            set { _position = value ?? new Point3d(); }
        }

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified point is equal to the current point.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other point to comparae with the current point.</param>
        public bool Equals(Point other)
        {
            if(other is null)
                return false;
            if(ReferenceEquals(this, other))
                return true;
            // Only Position is compared; base Geometry state is not consulted here.
            return Position.Equals(other.Position);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current point.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to comparae with the current point.</param>
        public override bool Equals(object obj)
        {
            // An object that is not a Point becomes null and compares unequal.
            return this.Equals(obj as Point);
        }


        /// <summary>
        /// Serves as a hash function for a point.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Hashes Position only, matching the fields used by Equals.
            return Position.GetHashCode();
        }

        /// <summary>
        /// Determines if the 2 specified points are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left point.</param>
        /// <param name="right">Right point.</param>
        public static bool operator ==(Point left, Point right)
        {
            // The `is null` test does not re-enter this operator. Two nulls are equal.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified points are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left point.</param>
        /// <param name="right">Right point.</param>
        public static bool operator !=(Point left, Point right)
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
            // Runs after base validation, so base errors are reported first.
            if (!Position.IsValid)
                throw new ValidateGeometryException("Point position point contains bad data.");
        }
    }
}
