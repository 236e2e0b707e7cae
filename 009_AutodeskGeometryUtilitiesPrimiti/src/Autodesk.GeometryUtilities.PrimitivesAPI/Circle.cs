/*
 * Describes a circle by a center point, a unit normal and a radius vector. Its parameter range
 * starts as the finite interval from -π to π. Null assignments fall back to the origin, the Z axis
 * and the X axis. Validate checks the inherited range and then the vectors, and it may rescale
 * Normal in place before the orthogonality test.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a circle using center point, normal vector and radius values. </summary>
    public class Circle : Curve, IEquatable<Circle>
    {
        public Circle()
        {
            // Both constructors give the range a span of exactly 2π.
            Range = new ParamRange(ParamRange.RangeType.Finite, - Math.PI, Math.PI);
        }

        public Circle(Point3d center, Vector3d normal, Vector3d radius)
        {
            Center = center;
            Normal = normal;
            Radius = radius;
            Range = new ParamRange(ParamRange.RangeType.Finite, - Math.PI, Math.PI);
        }


        /// <summary> Set the fixed display point of the circle </summary>
        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        /// <summary> Set the normal vector direction of the circle. </summary>
        public Vector3d Normal
        {
            get { return _normal; }
            set
            {
                // Stores the unit form of the given vector, so a normal of (0, 0, 5) is kept as
                // (0, 0, 1).
                _normal = value != null ? value.Unit : Vector3d.ZAxis;
            }
        }

        public Vector3d Radius
        {
            get { return _radius; }
            set { _radius = value ?? Vector3d.XAxis; }
        }

        public bool Equals(Circle other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Includes the range through the base comparison, so two circles with the same
            // geometry but different ranges are unequal.
            return base.Equals(other) && Center.Equals(other.Center) && Normal.Equals(other.Normal) && Radius.Equals(other.Radius);
        }

        public override bool Equals(object obj) => Equals(obj as Circle);

        public override int GetHashCode() => base.GetHashCode() ^ Center.GetHashCode() ^ Normal.GetHashCode() ^ Radius.GetHashCode();
        public static bool operator ==(Circle left, Circle right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Circle left, Circle right) => !(left == right);

        public override void Validate()
        {
            base.Validate();
            if (Center.IsValid == false)
                throw new ValidateGeometryException("Circle center point contains bad data.");
            if (Normal.IsValid == false || Normal.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Circle normal vector contains bad data or is null.");
            if (Radius.IsValid == false || Radius.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Circle radius vector contains bad data or is null.");
            // Unitizing happens only after the zero-length check, so a null-length normal is
            // rejected instead of being scaled.
            if (!Normal.IsUnit)
                Normal.Unitize();
            // Orthogonality is judged within Tolerance.Angular, so a radius slightly off the
            // circle plane still passes.
            if (!Normal.IsOrthogonalTo(Radius, Tolerance.Angular))
                throw new ValidateGeometryException("Circle normal and radius vectors must be orthogonal.");
        }

        private Point3d _center = Point3d.Origin;

        private Vector3d _normal = Vector3d.ZAxis;

        private Vector3d _radius = Vector3d.XAxis;
    }
}
