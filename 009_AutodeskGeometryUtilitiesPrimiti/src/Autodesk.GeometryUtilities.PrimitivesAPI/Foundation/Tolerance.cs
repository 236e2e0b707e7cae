using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A mathematical tolerance object.
    /// </summary>
    public static class Tolerance
    {
        /// <summary>
        /// Length.
        /// </summary>
        public const double Length = 1.0e-06;

        /// <summary>
        /// Angular, in radians.
        /// </summary>
        public const double Angular = 1.0e-10;

        /// <summary>
        /// Machine.
        /// </summary>
        public const double Machine = 1e-11;

        /// <summary>
        /// Is the value "essentially" zero?
        /// </summary>
        /// <param name="value">Value to check.</param>
        /// <param name="tolerance">Tolerance.</param>
        public static bool IsEssentiallyZero(double value, double tolerance = Machine)
        {
            // The bound is inclusive. With Machine, 1e-11 counts as zero and 2e-11 does not.
            return Math.Abs(value) <= tolerance;
        }

        /// <summary>
        /// Are the values "essentially" equal?
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        /// <param name="tolerance">Tolerance.</param>
        public static bool AreEssentiallyEqual(double left, double right, double tolerance = Machine)
        {
            // This is an absolute difference, not a relative one. Under Machine, 1.0 and 1.0 +
            // 5e-12 are equal, but 1.0 and 1.00001 are not.
            return Math.Abs(left - right) <= tolerance;
        }
    }
}
