using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A torus object.
    /// </summary>
    public class Torus : Surface, IEquatable<Torus>
    {
        /// <summary>
        /// Major radius.
        /// </summary>
        public double MajorRadius { get; set; } = 1.0;

        /// <summary>
        /// Minor radius.
        /// </summary>
        public double MinorRadius { get; set; } = 1.0;

        /// <summary>
        /// The defaults are the origin, a Z axis and an X coord axis. These are orthogonal, so a
        /// default torus passes the axis checks.
        /// </summary>
        private Point3d _center = Point3d.Origin;
        private Vector3d _axis = Vector3d.ZAxis;
        private Vector3d _coordAxis = Vector3d.XAxis;

        /// <summary>
        /// Construct a torus surface.
        /// </summary>
        public Torus() { }

        /// <summary>
        /// Construct a torus surface using parameters.
        /// <param name="center">center</param>
        /// <param name="axis">axis</param>
        /// <param name="majorRadius">majorRadius</param>
        /// <param name="minorRadius">minorRadius</param>
        /// <param name="coordAxis">coordAxis</param>
        /// <param name="lemon">lemon</param>
        /// </summary>
        public Torus(Point3d center, Vector3d axis, double majorRadius, double minorRadius, Vector3d coordAxis, bool lemon = false)
        {
            // Each assignment goes through its setter. Axis and CoordAxis are stored unitized.
            Center = center;
            Axis = axis;
            MajorRadius = majorRadius;
            MinorRadius = minorRadius;
            CoordAxis = coordAxis;
            // Lemon is set last. It changes how Validate treats a negative MajorRadius.
            Lemon = lemon;
        }

        #region Properties

        /// <summary>
        /// Center.
        /// </summary>
        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        /// <summary>
        /// Axis.
        /// </summary>
        public Vector3d Axis
        {
            get { return _axis; }
            // The axis is stored as value.Unit. Null becomes the Z axis.
            set { _axis = (value != null) ? value.Unit : Vector3d.ZAxis; }
        }

        /// <summary>
        /// Coordinate defining angle zero.
        /// </summary>
        public Vector3d CoordAxis
        {
            get { return _coordAxis; }
            // CoordAxis is also stored unitized. Null becomes the X axis.
            set { _coordAxis = (value != null) ? value.Unit : Vector3d.XAxis; }
        }

        /// <summary>
        /// When MajorRadius is negative, is the torus a lemon torus?
        /// </summary>
        public bool Lemon { get; set; }

        #endregion

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified torus is equal to the current torus.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other torus to comparae with the current torus.</param>
        public bool Equals(Torus other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Radii are compared within Tolerance.Machine (1e-11), so 1.0 and 1.0 + 5e-12 match.
            // Vectors use their own Equals.
            return base.Equals(other) &&
                    Center.Equals(other.Center) &&
                    Axis.Equals(other.Axis) &&
                    Tolerance.AreEssentiallyEqual(MajorRadius, other.MajorRadius) &&
                    Tolerance.AreEssentiallyEqual(MinorRadius, other.MinorRadius) &&
                    CoordAxis.Equals(other.CoordAxis) &&
                    Lemon.Equals(other.Lemon);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current torus.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to comparae with the current torus.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as Torus);
        }

        /// <summary>
        /// Serves as a hash function for a torus.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Combines the same fields that Equals compares.
            return base.GetHashCode() ^
                Center.GetHashCode() ^
                Axis.GetHashCode() ^
                MajorRadius.GetHashCode() ^
                MinorRadius.GetHashCode() ^
                CoordAxis.GetHashCode() ^
                Lemon.GetHashCode();
        }

        /// <summary>
        /// Determines if the 2 specified torus are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left torus.</param>
        /// <param name="right">Right torus.</param>
        public static bool operator ==(Torus left, Torus right)
        {
            // The `is null` test does not re-enter this operator. Two nulls are equal.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified torus are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left torus.</param>
        /// <param name="right">Right torus.</param>
        public static bool operator != (Torus left, Torus right)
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
            // Bad data is checked before the radius and axis rules below.
            if (!Center.IsValid)
                throw new ValidateGeometryException("Torus center point contains bad data.");
            if (!Axis.IsValid || Axis.IsNull())
                throw new ValidateGeometryException("Torus axis vector contains bad data or is null.");
            // A negative major radius is allowed only for a lemon torus. Zero passes.
            if (MajorRadius < 0 && !Lemon)
                throw new ValidateGeometryException("Torus major radius must be positive.");
            // Zero passes, and only a negative minor radius is rejected.
            if (MinorRadius < 0)
                throw new ValidateGeometryException("Torus minor radius must be positive.");
            // The coord axis must be valid and not null before Unitize and the orthogonality test.
            if (!CoordAxis.IsValid || CoordAxis.IsNull())
                throw new ValidateGeometryException("Torus coord axis vector contains bad data or is null.");
            // Both axes are stored unitized by their setters. These steps cover a stored vector
            // that is no longer unit.
            if (!Axis.IsUnit)
                Axis.Unitize();
            if (!CoordAxis.IsUnit)
                CoordAxis.Unitize();
            // Tested after both axes have passed their data and null checks.
            if (!CoordAxis.IsOrthogonalTo(Axis))
                throw new ValidateGeometryException("Torus coord axis and axis vectors must be orthogonal.");
            if (Lemon)
            {
                // MinorRadius is already known to be non-negative, so MajorRadius < 0 alone
                // implies MajorRadius < MinorRadius. For example, major -0.5 with minor 1 passes,
                // and major 0 with Lemon set fails.
                if (!(MajorRadius < 0 && MajorRadius < MinorRadius))
                    throw new ValidateGeometryException("Lemon torus must have MajorRadius < 0 and MajorRadius < MinorRadius.");
            }

        }
    }
}
