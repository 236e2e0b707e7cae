/*
 * Holds a parameter interval as a type plus low and high bounds, where the type decides which
 * bounds matter. Curves store it as their range, and IsValid checks only the bounds the type uses.
 * Equality compares the type exactly and the bounds within tolerance.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    public class ParamRange : Base, IEquatable<ParamRange>
    {
        /// <summary>
        /// Type starts as Infinite, the enum's zero value, with both bounds 0.
        /// </summary>
        public ParamRange()
        {
        }

        public ParamRange(RangeType type, double low, double high)
        {
            Type = type;
            Low = low;
            High = high;
        }

        public enum RangeType
        {
            Infinite = 0,
            Finite = 1,
            BoundBelow = 2,
            BoundAbove = 3,
            Empty = 4
        }

        public RangeType Type { get; set; }
        public double Low { get; set; }
        public double High { get; set; }

        public bool Equals(ParamRange other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Both bounds are compared even for types that ignore them, so two Infinite ranges
            // with different stored bounds are not equal.
            return Type == other.Type && Tolerance.AreEssentiallyEqual(Low, other.Low) && Tolerance.AreEssentiallyEqual(High, other.High);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ParamRange);
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() ^ Low.GetHashCode() ^ High.GetHashCode();
        }

        public bool IsValid
        {
            get
            {
                // Infinite and Empty are valid whatever the bounds; Finite needs both bounds
                // finite and Low <= High, so 2 to 1 fails; BoundBelow checks only Low and
                // BoundAbove only High.
                switch (Type)
                {
                    case RangeType.Infinite:
                    case RangeType.Empty:
                        return true;
                    case RangeType.Finite:
                        return !double.IsNaN(High) && !double.IsInfinity(High) && !double.IsNaN(Low) && !double.IsInfinity(Low) && Low <= High;
                    case RangeType.BoundBelow:
                        return !double.IsNaN(Low) && !double.IsInfinity(Low);
                    case RangeType.BoundAbove:
                        return !double.IsNaN(High) && !double.IsInfinity(High);
                    // Reached only by integers cast to RangeType that match no named member.
                    default:
                        return false;
                }
            }
        }

        public static bool operator ==(ParamRange left, ParamRange right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(ParamRange left, ParamRange right)
        {
            return !(left == right);
        }
    }
}
