using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a RGBA color with 8 bits per channel. </summary>
    public class Color : IEquatable<Color>, IComparable<Color>, IComparable
    {
        /// <summary>
        /// The default color is opaque black.
        /// </summary>
        public Color()
        {
            Red = 0;
            Green = 0;
            Blue = 0;
            Alpha = 255;
        }

        public Color(int r, int g, int b, int a)
        {
            Red = r;
            Green = g;
            Blue = b;
            Alpha = a;
            // Only this constructor checks the 0-255 range, after assigning. The property setters
            // and the parameterless constructor accept any int.
            if (Red < 0 || Red > 255 || Green < 0 || Green > 255 || Blue < 0 || Blue > 255 || Alpha < 0 || Alpha > 255)
                throw new ValidateGeometryException("Face color components need to be within 0 to 255.");
        }

        /// <summary> Red channel value in the range of 0-255. </summary>
        public int Red { get; set; }

        /// <summary> Green channel value in the range of 0-255. </summary>
        public int Green { get; set; }

        /// <summary> Blue channel value in the range of 0-255. </summary>
        public int Blue { get; set; }

        /// <summary> Alpha channel value in the range of 0-255. </summary>
        public int Alpha { get; set; }

        public bool Equals(Color other)
        {
            // other == null goes through the overloaded operator, which tests references before
            // calling Equals, so this does not recurse.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Red == other.Red && Green == other.Green && Blue == other.Blue && Alpha == other.Alpha;
        }

        public override bool Equals(object obj)
        {
            if (obj is not Color)
                return false;
            return Equals((Color)obj);
        }

        public override int GetHashCode() => Red.GetHashCode() ^ Green.GetHashCode() ^ Blue.GetHashCode() ^ Alpha.GetHashCode();

        /// <summary> Compares the current object with another object of the same type, returning an indication of their relative sort order. </summary>
        public int CompareTo(Color other)
        {
            // Orders by Red, then Green, Blue and Alpha. For example, (1, 0, 0, 0) sorts after (0,
            // 255, 255, 255).
            if (other == null)
                throw new ArgumentNullException("other");
            if (ReferenceEquals(this, other))
                return 0;

            if (Red != other.Red)
                return Red < other.Red ? -1 : 1;

            if (Green != other.Green)
                return Green < other.Green ? -1 : 1;

            if (Blue != other.Blue)
                return Blue < other.Blue ? -1 : 1;

            if (Alpha != other.Alpha)
                return Alpha < other.Alpha ? -1 : 1;

            return 0;
        }

        /// <summary> Compares the current object with another object of the same type, returning an indication of their relative sort order. </summary>
        public int CompareTo(object obj)
        {
            // A non-Color argument throws InvalidCastException. Null reaches the typed overload
            // and throws ArgumentNullException.
            return CompareTo((Color)obj);
        }

        public static bool operator ==(Color left, Color right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            if (ReferenceEquals(left, null))
                return !ReferenceEquals(right, null);

            return !(left.Equals(right));
        }
    }
}
