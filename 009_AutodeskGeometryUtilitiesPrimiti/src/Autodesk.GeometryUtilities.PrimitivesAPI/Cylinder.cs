using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a right circular cylinder. </summary>
    public class Cylinder : Surface, IEquatable<Cylinder>
    {
        public Cylinder() { }

        /// <summary>
        /// Assigned through the setters, so null arguments fall back to Origin, ZAxis and XAxis,
        /// and the axis is stored as a unit vector. GenCoordScale is only checked in Validate.
        /// </summary>
        public Cylinder(Point3d center, Vector3d axis, Vector3d radius, double genCoordScale)
        {
            Center = center;
            Axis = axis;
            Radius = radius;
            GenCoordScale = genCoordScale;
        }

        /// <summary> Center point of the cylinder. </summary>
        public Point3d Center
        {
            get { return _center; }
            set { _center = value ?? Point3d.Origin; }
        }

        /// <summary> Normalized vector along the center axis of the cylinder. </summary>
        public Vector3d Axis
        {
            get { return _axis; }
            set { _axis = value != null ? value.Unit : Vector3d.ZAxis; }
        }

        /// <summary> Vector from the center point of the cylidner to a point on its base. </summary>
        public Vector3d Radius
        {
            get { return _radius; }
            set { _radius = value ?? Vector3d.XAxis; }
        }

        /// <summary> 
        /// When GenCoordScale is 1 a half meridian is one half of a circle as expected. 
        /// <para> When the scaling factor is greater than 1 they are compressed toward the bottom, and vice versa. </para>
        /// </summary>
        public double GenCoordScale { get; set; } = 1.0;

        public bool Equals(Cylinder other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // GenCoordScale compares within Tolerance.Machine. The point and vectors compare
            // through their own Equals.
            return base.Equals(other) 
                && Center.Equals(other.Center) 
                && Axis.Equals(other.Axis) 
                && Radius.Equals(other.Radius) 
                && Tolerance.AreEssentiallyEqual(GenCoordScale, other.GenCoordScale, Tolerance.Machine);
        }

        public override bool Equals(object obj) => Equals(obj as Cylinder);

        public override int GetHashCode() => base.GetHashCode() ^ Center.GetHashCode() ^ Axis.GetHashCode() ^ Radius.GetHashCode() ^ GenCoordScale.GetHashCode();

        public static bool operator ==(Cylinder left, Cylinder right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Cylinder left, Cylinder right) => !(left == right);

        public override void Validate()
        {
            base.Validate();
            if (Center.IsValid is false)
                throw new ValidateGeometryException("Cylinder center point contains bad data.");
            // Null here means shorter than Tolerance.Length.
            if (Axis.IsValid is false || Axis.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Cylinder axis vector contains bad data or is null.");
            if (Radius.IsValid is false || Radius.IsNull(Tolerance.Length))
                throw new ValidateGeometryException("Cylinder radius vector contains bad data or is null.");
            // Axis is unitized only if it is not already unit, before the orthogonality test, so
            // Validate may change the instance.
            if (!Axis.IsUnit)
                Axis.Unitize();
            if (!Axis.IsOrthogonalTo(Radius, Tolerance.Angular))
                throw new ValidateGeometryException("Cylinder axis and radius vectors must be orthogonal.");
            // Values essentially zero under Tolerance.Machine fail, as do negative values. The
            // default of 1.0 passes.
            if (Tolerance.IsEssentiallyZero(GenCoordScale, Tolerance.Machine) || GenCoordScale < 0.0)
                throw new ValidateGeometryException("Cylinder scale value must be positive and non-zero.");
        }

        private Point3d _center = Point3d.Origin;

        private Vector3d _axis = Vector3d.ZAxis;

        private Vector3d _radius = Vector3d.XAxis;
    }
}
