/*
 * A mutable 2D vector with value equality: Equals, ==, != and GetHashCode all use X and Y exactly,
 * so vectors differing only by rounding are unequal.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> A vector in 2D space. </summary>
    public class Vector2d : Base, IEquatable<Vector2d>
    {
        public Vector2d()
        {
        }

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary> True when no component is NaN or infinite. </summary>
        public bool IsValid => double.IsFinite(X) && double.IsFinite(Y);

        public bool Equals(Vector2d other)
        {
            if (other is null)
                return false;
            // Exact double comparison with no tolerance; a NaN component makes the vectors
            // unequal, even to themselves.
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Vector2d);
        }

        /// <summary>
        /// X and Y are settable, so changing a vector held as a key or set member changes its hash
        /// and loses it.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(Vector2d left, Vector2d right)
        {
            // Null equals only null; a non-null left defers to Equals, which rejects null.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Vector2d left, Vector2d right)
        {
            return !(left == right);
        }
    }
}
