/*
 * Describes an ellipse by a center, a unit normal, a major-radius vector and the ratio of the
 * minor radius to the major radius. Like Circle, its range starts as the finite interval from -π
 * to π, and null vector assignments fall back to the origin, the Z axis and the X axis. Validate
 * checks the inherited range, then the point and vectors, then the ratio. It may unitize Normal in
 * place along the way.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    public class Ellipse : Curve, IEquatable<Ellipse>
    {
        public Ellipse()
        {
            // The range is set explicitly here because the base Curve range would otherwise stay
            // as a new ParamRange.
            Range = new ParamRange(ParamRange.RangeType.Finite, - Math.PI, Math.PI); ;
        }

        public Ellipse(Point3d center, Vector3d normal, Vector3d majorRadius, double radiusRatio)
        {
            Center = center;
            Normal = normal;
            MajorRadius = majorRadius;
            RadiusRatio = radiusRatio;
            Range = new ParamRange(ParamRange.RangeType.Finite, - Math.PI, Math.PI); ;
        }


        /// <summary> Set the fixed display point of the ellipse </summary>
        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        /// <summary> Set the normal vector direction of the ellipse. </summary>
        public Vector3d Normal
        {
            get { return _normal; }
            set
            {
                // Stores the unit form of the given vector, so later reads see length one.
                _normal = value != null ? value.Unit : Vector3d.ZAxis;
            }
        }

        /// <summary> Set the major radius of the ellipse. The major radius gives the direction of the major axis of the ellipse. </summary>
        public Vector3d MajorRadius
        {
            get { return _majorRadius; }
            set { _majorRadius = value ?? Vector3d.XAxis; }
        }

        /// <summary> Ratio of the minor radius length to the major radius length of the ellipse. </summary>
        public double RadiusRatio { get; set; } = 0.5;

        public bool Equals(Ellipse other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Center, Normal and MajorRadius go through their own Equals, but RadiusRatio is
            // compared with exact ==.
            return base.Equals(other) 
                && Center.Equals(other.Center) 
                && Normal.Equals(other.Normal) 
                && MajorRadius.Equals(other.MajorRadius) 
                && RadiusRatio == other.RadiusRatio;
        }

        public override bool Equals(object obj) => Equals(obj as Ellipse);

        public override int GetHashCode() => base.GetHashCode() ^ Center.GetHashCode() ^ Normal.GetHashCode() ^ MajorRadius.GetHashCode() ^ RadiusRatio.GetHashCode();

        public static bool operator ==(Ellipse left, Ellipse right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Ellipse left, Ellipse right) => !(left == right);

        public override void Validate()
        {
            // Runs the range check from Curve before any ellipse-specific check.
            base.Validate();
            if (Center.IsValid == false)
                throw new ValidateGeometryException("Ellipse center point contains bad data.");
            if (Normal.IsValid == false || Normal.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Ellipse normal vector contains bad data or is null.");
            if (MajorRadius.IsValid == false || MajorRadius.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Ellipse radius vector contains bad data or is null.");
            // Reached only after the zero-length check has passed, so unitizing never divides by a
            // near-zero length.
            if (!Normal.IsUnit)
                Normal.Unitize();
            if (!Normal.IsOrthogonalTo(MajorRadius, Tolerance.Angular))
                throw new ValidateGeometryException("Ellipse normal and radius vectors must be orthogonal.");
            // The ratio must be above Tolerance.Machine and at most 1.0. The default 0.5 passes,
            // while 0 or 1.5 throw.
            if (RadiusRatio <= Tolerance.Machine || RadiusRatio > 1.0)
                throw new ValidateGeometryException("Ellipse radius ratio must be between 0 and 1 (not inclusive).");
        }

        private Point3d _center = Point3d.Origin;

        private Vector3d _normal = Vector3d.ZAxis;

        private Vector3d _majorRadius = Vector3d.XAxis;
    }
}
