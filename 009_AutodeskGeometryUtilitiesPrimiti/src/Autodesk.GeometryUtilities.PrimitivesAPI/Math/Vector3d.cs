using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> A vector in 3D space. </summary>
    public class Vector3d : Base, IEquatable<Vector3d>
    {
        public Vector3d()
        {
        }

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary> A new unit vector along X. </summary>
        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        /// <summary> A new unit vector along Z. </summary>
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        /// <summary> True when no component is NaN or infinite. </summary>
        public bool IsValid => double.IsFinite(X) && double.IsFinite(Y) && double.IsFinite(Z);

        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool IsUnit => Tolerance.AreEssentiallyEqual(Magnitude, 1.0, Tolerance.Length);

        /// <summary> A unit copy of this vector; a null vector stays null. </summary>
        public Vector3d Unit
        {
            get
            {
                var unit = new Vector3d(X, Y, Z);
                unit.Unitize();
                return unit;
            }
        }

        /// <summary> Scales this vector to unit length in place; a null vector is left as it is. </summary>
        public void Unitize()
        {
            var magnitude = Magnitude;
            if (Tolerance.IsEssentiallyZero(magnitude))
                return;
            X /= magnitude;
            Y /= magnitude;
            Z /= magnitude;
        }

        public bool IsNull(double tolerance = Tolerance.Length)
        {
            return Magnitude <= tolerance;
        }

        /// <summary> True when the angle between the two directions differs from 90 degrees by no more than the tolerance. </summary>
        public bool IsOrthogonalTo(Vector3d other, double tolerance = Tolerance.Angular)
        {
            var magnitudes = Magnitude * other.Magnitude;
            if (Tolerance.IsEssentiallyZero(magnitudes))
                return false;
            var cosine = (X * other.X + Y * other.Y + Z * other.Z) / magnitudes;
            return Math.Abs(cosine) <= tolerance;
        }

        public bool Equals(Vector3d other)
        {
            if (other is null)
                return false;
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Vector3d);
        }

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public static bool operator ==(Vector3d left, Vector3d right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Vector3d left, Vector3d right)
        {
            return !(left == right);
        }

        public static Vector3d operator *(Vector3d vector, double scale)
        {
            return new Vector3d(vector.X * scale, vector.Y * scale, vector.Z * scale);
        }

        /// <summary> The cross product. </summary>
        public static Vector3d operator *(Vector3d left, Vector3d right)
        {
            return new Vector3d(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z, left.X * right.Y - left.Y * right.X);
        }

        public static Vector3d operator -(Vector3d vector)
        {
            return new Vector3d(-vector.X, -vector.Y, -vector.Z);
        }
    }
}
