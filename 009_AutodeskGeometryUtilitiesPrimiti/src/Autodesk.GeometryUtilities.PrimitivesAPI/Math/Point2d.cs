/*
 * A mutable 2D point with value equality: Equals, ==, != and GetHashCode all use X and Y exactly,
 * so points that differ only by rounding are unequal.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> A point in 2D space. </summary>
    public class Point2d : Base, IEquatable<Point2d>
    {
        public Point2d()
        {
        }

        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary> True when no coordinate is NaN or infinite. </summary>
        public bool IsValid => double.IsFinite(X) && double.IsFinite(Y);

        public bool Equals(Point2d other)
        {
            if (other is null)
                return false;
            // Exact double comparison: a NaN coordinate compares unequal, so such a point does not
            // equal even itself.
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Point2d);
        }

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(Point2d left, Point2d right)
        {
            // A null left operand equals only a null right one; otherwise Equals returns false for
            // a null right side.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Point2d left, Point2d right)
        {
            return !(left == right);
        }
    }
}
