namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// Scalar accessors over Circle and Ellipse: radii are read from the stored radius vectors, and
    /// angles are read from a finite Range.
    /// </summary>
    public static class Extensions
    {
        /// <summary> The radius of the circle. </summary>
        public static double Radius(this Circle circle)
        {
            return circle.Radius.Magnitude;
        }

        /// <summary> The radius of the circle. </summary>
        /// <param name="circle"> The circle. </param>
        /// <param name="radius"> The new radius. </param>
        public static void Radius(this Circle circle, double radius)
        {
            // A zero radius vector has no direction to scale, so the X axis is used first. Setting
            // radius 3 on a null radius gives (3, 0, 0).
            if (circle.Radius.IsNull())
                circle.Radius = Vector3d.XAxis;
            circle.Radius = circle.Radius.Unit * radius;
        }

        /// <summary> The direction of the starting point, a unit vector. For circles it is same as the Radius vector. </summary>
        public static Vector3d ReferenceVector(this Circle circle)
        {
            return circle.Radius.Unit;
        }

        /// <summary> The direction of the starting point, a unit vector. For circles it is same as the Radius vector. </summary>
        /// <param name="circle"> The circle. </param>
        /// <param name="referenceVector"> The reference vector. </param>
        public static void ReferenceVector(this Circle circle, Vector3d referenceVector)
        {
            // Keeps the current length and replaces only the direction. With a zero length there
            // is nothing to keep, so referenceVector is stored as given, length included.
            var currentRadius = circle.Radius.Magnitude;
            if (Tolerance.IsEssentiallyZero(currentRadius))
            {
                circle.Radius = referenceVector;
                return;
            }
            circle.Radius = referenceVector.Unit * currentRadius;
        }

        /// <summary> The start angle along the circumference. </summary>
        /// <param name="circle"> The circle. </param>
        public static double StartAngle(this Circle circle)
        {
            // Only a finite range is read; any other type throws even if Low holds a value.
            if (circle.Range.Type != ParamRange.RangeType.Finite)
                throw new ValidateGeometryException("Range type is not finite.");

            return circle.Range.Low;
        }

        /// <summary> The start angle along the circumference. </summary>
        /// <param name="circle"> The circle. </param>
        /// <param name="startAngle"> The start angle. </param>
        public static void StartAngle(this Circle circle, double startAngle)
        {
            // Forces the range to finite and leaves High as it was, so set the end angle as well.
            circle.Range.Type = ParamRange.RangeType.Finite;
            circle.Range.Low = startAngle;
        }

        /// <summary> The end angle along the circumference. </summary>
        /// <param name="circle"> The circle. </param>
        public static double EndAngle(this Circle circle)
        {
            if (circle.Range.Type != ParamRange.RangeType.Finite)
                throw new ValidateGeometryException("Range type is not finite.");

            return circle.Range.High;
        }

        /// <summary> The end angle along the circumference. </summary>
        /// <param name="circle"> The circle. </param>
        /// <param name="endAngle"> The end angle. </param>
        public static void EndAngle(this Circle circle, double endAngle)
        {
            circle.Range.Type = ParamRange.RangeType.Finite;
            circle.Range.High = endAngle;
        }

        /// <summary> The radius of the major axis of the ellipse. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        public static double MajorRadius(this Ellipse ellipse)
        {
            return ellipse.MajorRadius.Magnitude;
        }

        /// <summary> The radius of the minor axis of the ellipse. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        public static double MinorRadius(this Ellipse ellipse)
        {
            // Minor radius = |major| * ratio. For example, 4 * 0.5 = 2.
            return ellipse.MajorRadius.Magnitude * ellipse.RadiusRatio;
        }

        /// <summary> The major (longest) radius. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        /// <param name="majorRadius"> The major radius. </param>
        public static void MajorRadius(this Ellipse ellipse, double majorRadius)
        {
            // A zero major radius would make the ratio below a division by zero.
            if (Tolerance.IsEssentiallyZero(majorRadius))
                throw new ValidateGeometryException("The major radius should not be set to zero.");

            if (ellipse.MajorRadius.IsNull())
                ellipse.MajorRadius = Vector3d.XAxis;

            // The minor radius is captured before the major vector changes so that it is
            // preserved. Major 4 with ratio 0.5 (minor 2), set to 8, gives ratio 0.25.
            var minorRadius = MinorRadius(ellipse);
            ellipse.MajorRadius = ellipse.MajorRadius.Unit * majorRadius;
            ellipse.RadiusRatio = minorRadius / majorRadius;
        }

        /// <summary> The minor (shortest) radius. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        /// <param name="minorRadius"> The minor radius. </param>
        public static void MinorRadius(this Ellipse ellipse, double minorRadius)
        {
            // The minor radius is stored only through the ratio, so zero is refused here.
            if (Tolerance.IsEssentiallyZero(minorRadius))
                throw new ValidateGeometryException("The minor radius should not be set to zero.");

            // With a null major vector the X axis makes the major length 1, so the ratio then
            // equals minorRadius.
            if (ellipse.MajorRadius.IsNull())
                ellipse.MajorRadius = Vector3d.XAxis;

            var majorRadius = MajorRadius(ellipse);
            // The ratio is left unchanged when the major length is within tolerance of zero. Major
            // 4 with minor 1 gives ratio 0.25.
            if (!Tolerance.IsEssentiallyZero(majorRadius))
                ellipse.RadiusRatio = minorRadius / majorRadius;
        }

        /// <summary> The direction of the starting point, a unit vector. Same as the Major radius vector. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        public static Vector3d ReferenceVector(this Ellipse ellipse)
        {
            return ellipse.MajorRadius.Unit;
        }

        /// <summary> The direction of the starting point, a unit vector. Same as the Major radius vector. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        /// <param name="referenceVector"> The reference vector. </param>
        public static void ReferenceVector(this Ellipse ellipse, Vector3d referenceVector)
        {
            // Keeps the current major length and swaps only the direction. With a zero length,
            // referenceVector is stored as given.
            var majorRadiusCurrent = ellipse.MajorRadius.Magnitude;
            if (Tolerance.IsEssentiallyZero(majorRadiusCurrent))
            {
                ellipse.MajorRadius = referenceVector;
                return;
            }
            ellipse.MajorRadius = referenceVector.Unit * majorRadiusCurrent;
        }

        /// <summary> The start angle along the ellipse. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        public static double StartAngle(this Ellipse ellipse)
        {
            // Reads Low only for a finite range; other range types throw.
            if (ellipse.Range.Type != ParamRange.RangeType.Finite)
                throw new ValidateGeometryException("Range type is not finite.");

            return ellipse.Range.Low;
        }

        /// <summary> The start angle along the ellipse. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        /// <param name="startAngle"> The start angle. </param>
        public static void StartAngle(this Ellipse ellipse, double startAngle)
        {
            // Switches the range to finite without touching High.
            ellipse.Range.Type = ParamRange.RangeType.Finite;
            ellipse.Range.Low = startAngle;
        }
        
        /// <summary> The end angle along the ellipse. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        public static double EndAngle(this Ellipse ellipse)
        {
            if (ellipse.Range.Type != ParamRange.RangeType.Finite)
                throw new ValidateGeometryException("Range type is not finite.");

            return ellipse.Range.High;
        }

        /// <summary> The end angle along the ellipse. </summary>
        /// <param name="ellipse"> The ellipse. </param>
        /// <param name="endAngle"> The end angle. </param>
        public static void EndAngle(this Ellipse ellipse, double endAngle)
        {
            ellipse.Range.Type = ParamRange.RangeType.Finite;
            ellipse.Range.High = endAngle;
        }
    }
}
