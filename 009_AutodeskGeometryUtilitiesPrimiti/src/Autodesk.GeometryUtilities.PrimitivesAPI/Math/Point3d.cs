/*
 * A mutable 3D point with exact value equality on X, Y and Z, plus operators that move it by a
 * Vector3d into a new point without changing either operand.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> A point in 3D space. </summary>
    public class Point3d : Base, IEquatable<Point3d>
    {
        public Point3d()
        {
        }

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary> A new point at (0, 0, 0). </summary>
        public static Point3d Origin => new Point3d();

        /// <summary> True when no coordinate is NaN or infinite. </summary>
        public bool IsValid => double.IsFinite(X) && double.IsFinite(Y) && double.IsFinite(Z);

        public bool Equals(Point3d other)
        {
            if (other is null)
                return false;
            // Exact double comparison: (0.1 + 0.2, 0, 0) does not equal (0.3, 0, 0), and any NaN
            // coordinate makes the points unequal.
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Point3d);
        }

        /// <summary>
        /// X, Y and Z are settable, so changing a point already used as a dictionary key or set
        /// member changes its hash and it can no longer be found.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public static bool operator ==(Point3d left, Point3d right)
        {
            // A null left operand equals only a null right one; a non-null left defers to Equals,
            // which rejects null.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Point3d left, Point3d right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Adds componentwise: (1, 2, 3) + (0, 0, 5) gives (1, 2, 8).
        /// </summary>
        public static Point3d operator +(Point3d point, Vector3d vector)
        {
            return new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        }

        /// <summary>
        /// Subtracts componentwise, undoing +: (1, 2, 8) - (0, 0, 5) gives (1, 2, 3).
        /// </summary>
        public static Point3d operator -(Point3d point, Vector3d vector)
        {
            return new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        }
    }
}
