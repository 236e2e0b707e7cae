using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a right circular cone. </summary>
    public class Cone : Surface, IEquatable<Cone>
    {
        /// <summary>
        /// Defaults are center at Origin, axis ZAxis, radius XAxis, angle 0 and scale 1.
        /// </summary>
        public Cone() { }

        public Cone(Point3d center, Vector3d axis, Vector3d radius, double angle, double scale)
        {
            // Assigned through the setters, so nulls fall back to the defaults and the axis is
            // stored as a unit vector. Angle and Scale are not checked until Validate.
            Center = center;
            Axis = axis;
            Radius = radius;
            Angle = angle;
            Scale = scale;
        }

        /// <summary> Center point of the cone. </summary>
        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        /// <summary> Normalized vector along the center axis of the cone. </summary>
        public Vector3d Axis
        {
            get { return _axis; }
            set { _axis = value != null ? value.Unit : Vector3d.ZAxis; }
        }

        /// <summary> 
        /// Vector from the center point of the cone to a point on its base. This value also 
        /// represents the cone base radius. 
        /// 
        /// </summary>
        public Vector3d Radius
        {
            get { return _radius; }
            set { _radius = value ?? Vector3d.XAxis; }
        }

        /// <summary> 
        /// Angle, in radians, from the base plane of the cone to its slanted surface. Positive cone angles expand as the parameter v increases 
        /// through the range of values from 0 to  1; negative cone angles contract as the parameter v increases through the range of values from 0 to 1. 
        /// The range for the Angle parameter is [-PI/2, PI/2]. 
        /// <para> It is worth noting that the parameter v is monotone linear along the cone major axis. </para>
        /// </summary>
        public double Angle { get; set; }

        /// <summary> 
        /// If the scale value is greater than 1, then the value of the parameter increases in value more rapidly in the direction of the axis as the value of the 
        /// minor radius increases. Conversely, if the scale value is less than 1, then the parameter u increases more rapidly in value further away from the axis. 
        /// The Scale parameter must be a positive nonzero value.
        /// </summary>
        public double Scale { get; set; } = 1.0;

        public bool Equals(Cone other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Angle and Scale compare within Tolerance.Machine. The point and vectors use their
            // own Equals.
            return base.Equals(other) 
                && Center.Equals(other.Center) 
                && Axis.Equals(other.Axis) 
                && Radius.Equals(other.Radius) 
                && Tolerance.AreEssentiallyEqual(Angle, other.Angle, Tolerance.Machine) 
                && Tolerance.AreEssentiallyEqual(Scale, other.Scale, Tolerance.Machine);
        }

        public override bool Equals(object obj) => Equals(obj as Cone);

        public override int GetHashCode() => base.GetHashCode() ^ Center.GetHashCode() ^ Axis.GetHashCode() ^ Radius.GetHashCode() ^ Angle.GetHashCode() ^ Scale.GetHashCode();

        public static bool operator ==(Cone left, Cone right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Cone left, Cone right) => !(left == right);

        public override void Validate()
        {
            base.Validate();
            if (Center.IsValid is false)
                throw new ValidateGeometryException("Cone center point contains bad data.");
            // Null here means shorter than Tolerance.Length.
            if (Axis.IsValid is false || Axis.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Cone axis vector contains bad data or is null.");
            if (Radius.IsValid is false || Radius.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Cone radius vector contains bad data or is null.");
            // Unitize runs only when Axis is not already unit, ahead of the orthogonality test, so
            // Validate can change the instance.
            if (!Axis.IsUnit)
                Axis.Unitize();
            if (!Axis.IsOrthogonalTo(Radius, Tolerance.Angular))
                throw new ValidateGeometryException("Cone axis and radius vectors must be orthogonal.");
            double halfPI = 0.5 * Math.PI;
            // The bounds are inclusive: exactly -PI/2 and PI/2 pass.
            if (Angle < -halfPI || Angle > halfPI)
                throw new ValidateGeometryException("Cone angle must be between -PI/2 and PI/2.");
            // A scale that is essentially zero under Tolerance.Machine fails, as does any negative
            // value.
            if (Tolerance.IsEssentiallyZero(Scale, Tolerance.Machine) || Scale < 0.0)
                throw new ValidateGeometryException("Cone scale value must be positive and non-zero.");
        }

        private Point3d _center = Point3d.Origin;

        private Vector3d _axis = Vector3d.ZAxis;

        private Vector3d _radius = Vector3d.XAxis;
    }
}
