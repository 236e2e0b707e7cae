using System;
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// Static creators. Points, vectors, matrices and bounding boxes are checked with IsValid and
    /// throw ValidateGeometryException. Curves and surfaces are returned without Validate, so
    /// callers must validate them.
    /// </summary>
    public static class Factory
    {
        /// <summary> Create an default Point3d. </summary>
        public static Point3d CreatePoint3d()
        {
            var geometry = new Point3d();
            // Even the default instance is checked, so bad data surfaces here rather than in later
            // use.
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Point contains bad data.");

            return geometry;
        }

        /// <summary> Create a Point3d in x, y, z. </summary>
        /// <param name="x"> x component </param>
        /// <param name="y"> y component </param>
        /// <param name="z"> z component </param>
        public static Point3d CreatePoint3d(double x, double y, double z)
        {
            var geometry = new Point3d(x, y, z);
            // Component values that fail IsValid throw here instead of producing an unusable
            // point.
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Point contains bad data.");

            return geometry;
        }

        /// <summary> Create an default Point2d. </summary>
        public static Point2d CreatePoint2d()
        {
            var geometry = new Point2d();
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Point contains bad data.");

            return geometry;
        }

        /// <summary> Create a Point2d in x, y. </summary>
        /// <param name="x"> x component </param>
        /// <param name="y"> y component </param>
        public static Point2d CreatePoint2d(double x, double y)
        {
            var geometry = new Point2d(x, y);
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Point contains bad data.");

            return geometry;
        }

        /// <summary> Create an default Vector2d. </summary>
        public static Vector2d CreateVector2d()
        {
            var geometry = new Vector2d();
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Vector contains bad data.");

            return geometry;
        }

        /// <summary> Create a Vector2d in x, y. </summary>
        /// <param name="x"> x component </param>
        /// <param name="y"> y component </param>
        public static Vector2d CreateVector2d(double x, double y)
        {
            var geometry = new Vector2d(x, y);
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Vector contains bad data.");

            return geometry;
        }

        /// <summary> Create an default Vector3d. </summary>
        public static Vector3d CreateVector3d()
        {
            var geometry = new Vector3d();
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Vector contains bad data.");

            return geometry;
        }

        /// <summary> Create a Vector3d in x, y, z. </summary>
        /// <param name="x"> x component </param>
        /// <param name="y"> y component </param>
        /// <param name="z"> z component </param>
        public static Vector3d CreateVector3d(double x, double y, double z)
        {
            var geometry = new Vector3d(x, y, z);
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Vector contains bad data.");

            return geometry;
        }

        /// <summary> Create an default Matrix3d. </summary>
        public static Matrix3d CreateMatrix3d()
        {
            var geometry = new Matrix3d();
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Matrix contains bad data.");

            return geometry;
        }

        /// <summary> Create a Matrix3d from a 4 by 4 array. </summary>
        /// <param name="values"> values </param>
        public static Matrix3d CreateMatrix3d(double[,] values)
        {
            // The array shape is checked before any copy, so a 3x3 or 4x3 array throws
            // ArgumentException rather than an index error part way through.
            var rows = values.GetLength(0);
            var columns = values.GetLength(1);
            if (rows != 4 || columns != 4)
                throw new ArgumentException("Input values must be in the form of a double[4,4] array.");

            var geometry = new Matrix3d();
            // Copies element [i, j] into the same row and column. Validity is checked only after
            // all 16 values are in place.
            for (var i = 0; i < 4; ++i)
            {
                for (var j = 0; j < 4; ++j)
                {
                    geometry[i, j] = values[i, j];
                }
            }

            if (!geometry.IsValid)
                throw new ValidateGeometryException("Matrix contains bad data.");

            return geometry;
        }

        /// <summary> Create an default BoundingBox3d. </summary>
        public static BoundingBox3d CreateBoundingBox3d()
        {
            var geometry = new BoundingBox3d();
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Bounding box contains bad data.");

            return geometry;
        }

        /// <summary> Create a BoundingBox3d. </summary>
        /// <param name="min"> lower corner </param>
        /// <param name="max"> upper corner </param>
        public static BoundingBox3d CreateBoundingBox3d(Point3d min, Point3d max)
        {
            var geometry = new BoundingBox3d(min, max);
            // The corners are passed as min then max; whatever IsValid requires of them is
            // enforced here.
            if (!geometry.IsValid)
                throw new ValidateGeometryException("Bounding box contains bad data.");

            return geometry;
        }

        /// <summary> Create a default Circle. </summary>
        public static Circle CreateCircle()
        {
            // Returned without Validate, as are the other curve creators.
            return new Circle();
        }

        /// <summary> Create a Circle at <paramref name="center"/>, with <paramref name="normal"/>
        /// and a vector to the start of the range, <paramref name="radius"/>. The magnitude of
        /// <paramref name="radius"/> is the radius of the circle. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> normal </param>
        /// <param name="radius"> radius </param>
        public static Circle CreateCircle(Point3d center, Vector3d normal, Vector3d radius)
        {
            return new Circle(center, normal, radius);
        }

        /// <summary> Create a Circle at <paramref name="center"/>, with <paramref name="normal"/>
        /// and a vector to the start of the range,
        /// magnitude <paramref name="radius"/> and direction <paramref name="referenceVector"/>. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal">  normal </param>
        /// <param name="radius"> radius </param>
        /// <param name="referenceVector"> reference vector </param>
        public static Circle CreateCircle(Point3d center, Vector3d normal, double radius, Vector3d referenceVector)
        {
            // A zero radius would scale referenceVector to a zero vector. Only the direction of
            // referenceVector is used: radius 2 with (0, 5, 0) gives (0, 2, 0).
            if (Tolerance.IsEssentiallyZero(radius))
                throw new ValidateGeometryException("Radius cannot be zero.");

            return new Circle(center, normal, referenceVector.Unit * radius);
        }

        /// <summary> Create a Circular arc at <paramref name="center"/>, with <paramref name="normal"/>
        /// and a vector to the start of the range,
        /// radius <paramref name="radius"/>, from parameter <paramref name="startAngle"/> to
        /// <paramref name="endAngle"/>. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> normal </param>
        /// <param name="radius"> radius </param>
        /// <param name="startAngle"> start angle </param>
        /// <param name="endAngle"> end angle </param>
        public static Circle CreateArc(Point3d center, Vector3d normal, Vector3d radius,
            double startAngle, double endAngle)
        {
            // The object initializer replaces whatever Range the constructor set. Angles are not
            // checked here; ParamRange.IsValid requires startAngle <= endAngle for a finite range.
            return new Circle(center, normal, radius)
            {
                Range = new ParamRange(ParamRange.RangeType.Finite, startAngle, endAngle)
            };
        }

        /// <summary> Create a Circular arc at <paramref name="center"/>, with <paramref name="normal"/>
        /// and a vector to the start of the range,
        /// radius <paramref name="radius"/> and direction <paramref name="referenceVector"/>, from parameter
        /// <paramref name="startAngle"/> to <paramref name="endAngle"/>. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> normal </param>
        /// <param name="radius"> radius </param>
        /// <param name="referenceVector"> reference vector </param>
        /// <param name="startAngle"> start angle </param>
        /// <param name="endAngle"> end angle </param>
        public static Circle CreateArc(Point3d center, Vector3d normal, double radius, Vector3d referenceVector, double startAngle, double endAngle)
        {
            // Zero is refused because the radius vector is built by scaling referenceVector.Unit.
            if (Tolerance.IsEssentiallyZero(radius))
                throw new ValidateGeometryException("Radius cannot be zero.");

            // referenceVector supplies only the direction of the start point, and the finite range
            // replaces the default one.
            return new Circle(center, normal, referenceVector.Unit * radius)
            {
                Range = new ParamRange(ParamRange.RangeType.Finite, startAngle, endAngle)
            };
        }

        /// <summary> Create an Ellipse at <paramref name="center"/>, with plane normal <paramref name="normal"/>,
        /// major radius <paramref name="majorRadius"/>
        /// and ratio of minor radius to major radius <paramref name="radiusRatio"/>. The start value is the
        /// direction of the positive major radius. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> plane normal </param>
        /// <param name="majorRadius"> major radius </param>
        /// <param name="radiusRatio"> ratio of minor radius to major radius </param>
        public static Ellipse CreateEllipse(Point3d center, Vector3d normal, Vector3d majorRadius, double radiusRatio)
        {
            return new Ellipse(center, normal, majorRadius, radiusRatio);
        }

        /// <summary> Create an Ellipse at <paramref name="center"/>, with plane normal <paramref name="normal"/>,
        /// major radius <paramref name="majorRadius"/> pointing towards <paramref name="referenceVector"/>,
        /// and minor radius <paramref name="minorRadius"/>.
        /// The start value is the direction of the positive major radius. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> plane normal </param>
        /// <param name="majorRadius"> major radius </param>
        /// <param name="minorRadius"> minor radius </param>
        /// <param name="referenceVector"> reference vector </param>
        public static Ellipse CreateEllipse(Point3d center, Vector3d normal, double majorRadius, double minorRadius, Vector3d referenceVector)
        {
            // Both radii must be nonzero because the ratio divides by the major radius and a zero
            // minor radius gives ratio 0.
            if (Tolerance.IsEssentiallyZero(majorRadius) || Tolerance.IsEssentiallyZero(minorRadius))
                throw new ValidateGeometryException("Radius cannot be zero.");

            // Keeps the ratio at most 1. Equal radii are allowed and give ratio 1.0.
            if (minorRadius > majorRadius)
                throw new ValidateGeometryException("Major radius must be greater than minor radius.");

            // The major vector's length is majorRadius and its direction comes from
            // referenceVector. Major 4 with minor 1 gives ratio 0.25.
            return new Ellipse(center, normal, referenceVector.Unit * majorRadius, minorRadius/majorRadius);
        }

        /// <summary> Create an elliptical arc at <paramref name="center"/>, with plane normal <paramref name="normal"/>,
        /// major radius <paramref name="majorRadius"/> and ratio of minor radius to major radius. Specify the start and end
        /// parameters  in radians, from parameter <paramref name="startAngle"/> to <paramref name="endAngle"/>. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> plane normal </param>
        /// <param name="majorRadius"> major radius </param>
        /// <param name="radiusRatio"> ratio of minor radius to major radius </param>
        /// <param name="startAngle"> start angle </param>
        /// <param name="endAngle"> end angle </param>
        public static Ellipse CreateEllipticalArc(Point3d center, Vector3d normal, Vector3d majorRadius, double radiusRatio,
            double startAngle, double endAngle)
        {
            // Neither the ratio nor the angles are checked; Validate on the result is where they
            // get enforced.
            return new Ellipse(center, normal, majorRadius, radiusRatio)
            {
                Range = new ParamRange(ParamRange.RangeType.Finite, startAngle, endAngle)
            };
        }

        /// <summary> Create an elliptical arc at <paramref name="center"/>, with plane normal <paramref name="normal"/>,
        /// major radius <paramref name="majorRadius"/>, point towards <paramref name="referenceVector"/>,
        /// and minor radius <paramref name="minorRadius"/> . Specify the start and end
        /// parameters  in radians, from parameter <paramref name="startAngle"/> to <paramref name="endAngle"/>. </summary>
        /// <param name="center"> center </param>
        /// <param name="normal"> plane normal </param>
        /// <param name="majorRadius"> major radius </param>
        /// <param name="minorRadius"> minor radius </param>
        /// <param name="referenceVector"> reference vector </param>
        /// <param name="startAngle"> start angle </param>
        /// <param name="endAngle"> end angle </param>
        public static Ellipse CreateEllipticalArc(Point3d center, Vector3d normal, double majorRadius, double minorRadius,
            Vector3d referenceVector, double startAngle, double endAngle)
        {
            // Same radius rules as CreateEllipse: neither radius may be near zero.
            if (Tolerance.IsEssentiallyZero(majorRadius) || Tolerance.IsEssentiallyZero(minorRadius))
                throw new ValidateGeometryException("Radius cannot be zero.");

            // Rejecting a minor radius larger than the major one keeps minorRadius / majorRadius
            // at most 1.
            if (minorRadius > majorRadius)
                throw new ValidateGeometryException("Major radius must be greater than minor radius.");

            // Major 6 with minor 3 gives a vector of length 6 along referenceVector and ratio 0.5,
            // over the given angle range.
            return new Ellipse(center, normal, referenceVector.Unit * majorRadius, minorRadius / majorRadius)
            {
                Range = new ParamRange(ParamRange.RangeType.Finite, startAngle, endAngle)
            };
        }

        /// <summary> Create a default Line. </summary>
        public static Line CreateLine()
        {
            return new Line();
        }

        /// <summary> Create a line at <paramref name="position"/> with direction <paramref name="direction"/>. </summary>
        /// <param name="position"> position </param>
        /// <param name="direction"> direction. </param>
        public static Line CreateLine(Point3d position, Vector3d direction)
        {
            return new Line(position, direction);
        }

        /// <summary> Create a default B-curve. </summary>
        public static BCurve CreateBCurve()
        {
            return new BCurve();
        }

        /// <summary> Create a B-curve defined by <paramref name="degree"/>, <paramref name="knots"/>,
        /// <paramref name="controlPoints"/> and <paramref name="weights"/>. </summary>
        /// <param name="degree"> degree </param>
        /// <param name="knots"> knots </param>
        /// <param name="controlPoints"> control points </param>
        /// <param name="weights"> weights </param>
        public static BCurve CreateBCurve(int degree, List<double> knots,
            List<Point3d> controlPoints, List<double> weights)
        {
            // Degree, knots, control points and weights are not checked against each other here.
            return new BCurve
            {
                Degree = degree,
                Knots = knots,
                ControlPoints = controlPoints,
                Weights = weights
            };
        }

        /// <summary> Create a default Plane. </summary>
        public static Plane CreatePlane()
        {
            return new Plane();
        }

        /// <summary> Create a plane at <paramref name="origin"/> with normal <paramref name="normal"/>,
        /// and U axis as <paramref name="uAxis"/>. </summary>
        /// <param name="origin"> origin </param>
        /// <param name="normal"> plane normal</param>
        /// <param name="uAxis"> U axis </param>
        public static Plane CreatePlane(Point3d origin, Vector3d normal, Vector3d uAxis)
        {
            return new Plane(origin, normal, uAxis);
        }

        /// <summary> Create a default Point. </summary>
        public static Point CreatePoint()
        {
            return new Point();
        }

        /// <summary> Create a Point in x, y, z. </summary>
        /// <param name="x"> x component </param>
        /// <param name="y"> y component </param>
        /// <param name="z"> z component </param>
        public static Point CreatePoint(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        /// <summary> Create a Point at <paramref name="position"/> . </summary>
        /// <param name="position"> position </param>
        public static Point CreatePoint(Point3d position)
        {
            return new Point(position);
        }
    }
}
