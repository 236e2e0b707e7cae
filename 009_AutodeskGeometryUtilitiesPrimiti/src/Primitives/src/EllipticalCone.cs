/*
 * Describes an elliptical cone surface by a center point, a unit axis, a major radius vector, the
 * ratio of minor to major radius, an angle and a scale value. Setters replace null points and
 * vectors with defaults and keep the axis normalized, so a cone can be built field by field.
 * Validate checks the combined state afterwards and throws ValidateGeometryException at the first
 * rule broken. Equality compares every field, with numbers matched within tolerance.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    public class EllipticalCone : Surface, IEquatable<EllipticalCone>
    {
        /// <summary>
        /// The defaults are the origin, the Z axis and the X axis, so a default cone already has an
        /// axis orthogonal to its major radius.
        /// </summary>
        private Point3d _center = Point3d.Origin;
        private Vector3d _axis = Vector3d.ZAxis;
        private Vector3d _majorRadius = Vector3d.XAxis;

        public double RadiusRatio { get; set; } = 0.5;
        public double GenCoordScale { get; set; } = 1.0;

        public EllipticalCone()
        {
        }

        /// <summary>
        /// Assigns through the property setters, so null arguments fall back to defaults and the
        /// axis is stored as a unit vector.
        /// </summary>
        public EllipticalCone(Point3d center, Vector3d axis, Vector3d majorRadius, double radiusRatio, double angle, double genCoordScale)
        {
            Center = center;
            Axis = axis;
            MajorRadius = majorRadius;
            RadiusRatio = radiusRatio;
            Angle = angle;
            GenCoordScale = genCoordScale;
        }

        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        public Vector3d Axis
        {
            get { return _axis; }
            // Stores the unit form of the given axis, so axes that differ only in length compare
            // equal; a null value restores the Z axis.
            set { _axis = value != null ? value.Unit : Vector3d.ZAxis; }
        }

        public Vector3d MajorRadius
        {
            get { return _majorRadius; }
            set { _majorRadius = value ?? Vector3d.XAxis; }
        }

        /// <summary>
        /// Has no range check here; Validate requires a value from -PI/2 to PI/2 inclusive, and a
        /// default cone has 0.
        /// </summary>
        public double Angle { get; set; }

        public bool Equals(EllipticalCone other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Doubles are compared with Tolerance.AreEssentiallyEqual, so values within tolerance
            // count as equal; points and vectors use their own Equals.
            return base.Equals(other) && Center.Equals(other.Center) &&
                   Axis.Equals(other.Axis) && MajorRadius.Equals(other.MajorRadius) &&
                   Tolerance.AreEssentiallyEqual(RadiusRatio, other.RadiusRatio) &&
                   Tolerance.AreEssentiallyEqual(Angle, other.Angle) &&
                   Tolerance.AreEssentiallyEqual(GenCoordScale, other.GenCoordScale);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EllipticalCone);
        }

        public override int GetHashCode()
        {
            // Angle is left out of the hash, so cones that differ only in Angle get the same hash
            // code.
            return base.GetHashCode() ^ Center.GetHashCode() ^ Axis.GetHashCode() ^
                   MajorRadius.GetHashCode() ^ RadiusRatio.GetHashCode() ^ GenCoordScale.GetHashCode();
        }

        public static bool operator ==(EllipticalCone left, EllipticalCone right)
        {
            // A null left side equals only a null right side; otherwise Equals returns false for a
            // null right side.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(EllipticalCone left, EllipticalCone right)
        {
            return !(left == right);
        }

        public override void Validate()
        {
            base.Validate();
            if (!Center.IsValid)
                throw new ValidateGeometryException("Elliptical cone center point contains bad data.");

            if (!Axis.IsValid || Axis.IsNull())
                throw new ValidateGeometryException("Elliptical cone axis vector contains bad data or is null.");

            if (!MajorRadius.IsValid || MajorRadius.IsNull())
                throw new ValidateGeometryException("Elliptical cone radius vector contains bad data or is null.");

            // Runs only after the null check above, so a zero-length axis never reaches Unitize,
            // and the orthogonality test below sees a unit axis.
            if (!Axis.IsUnit)
                Axis.Unitize();

            if (!Axis.IsOrthogonalTo(MajorRadius))
                throw new ValidateGeometryException("Elliptical cone axis and radius vectors must be orthogonal.");

            // Accepts ratios above Tolerance.Machine up to and including 1.0; for example 0.5 and
            // 1.0 pass, while 0 or 1.2 throw.
            if (RadiusRatio <= Tolerance.Machine || RadiusRatio > 1.0)
                throw new ValidateGeometryException("Elliptical cone radius ratio must be between 0 and 1 (not inclusive).");

            if (Angle < -System.Math.PI / 2.0 || Angle > System.Math.PI / 2.0)
                throw new ValidateGeometryException("Cone angle must be between -PI/2 and PI/2.");

            // The second test also rejects positive values that are essentially zero.
            if (GenCoordScale <= 0.0 || Tolerance.IsEssentiallyZero(GenCoordScale))
                throw new ValidateGeometryException("Elliptical cone scale value must be positive and non-zero.");
        }
    }
}
