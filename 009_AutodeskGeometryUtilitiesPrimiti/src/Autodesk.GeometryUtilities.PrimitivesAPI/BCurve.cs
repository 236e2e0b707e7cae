/*
 * Describes a B-spline curve by its knots, control points, optional weights and degree. Its
 * parameter range follows the first and last knots until a caller sets Range, which pins the range
 * through the UserRange flag. Equality and hashing combine the inherited range with every list and
 * the degree. Validate runs the inherited range check first, then rejects non-finite or invalid
 * entries, then enforces the structural rules linking degree, knot count, knot order and weight
 * count.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a BSpline curve through a set of control points. </summary>
    public class BCurve : Curve, IEquatable<BCurve>
    {
        public BCurve() { }

        /// <summary> BCurve knot values. </summary> 
        public List<double> Knots
        {
            get { return _knots; }
            set { _knots = value ?? new List<double>(); }
        }

        /// <summary> BCurve control points. </summary>
        public List<Point3d> ControlPoints
        {
            get { return _controlPoints; }
            set { _controlPoints = value ?? new List<Point3d>(); }
        }

        /// <summary> BCurve weight values. </summary>
        public List<double> Weights
        {
            get { return _weights; }
            set { _weights = value ?? new List<double>(); }
        }

        /// <summary> BCurve degree. </summary>
        public int Degree { get; set; } = 1;

        /// <summary> Determine if a user-defined domain has been set for this BCurve. </summary>
        public bool UserRange { get; set; } = false;

        /// <summary>
        /// Parameter interval over which the BCurve is defined. Parameter values outside the domain 
        /// are not elements of the domain of the BCurve.
        /// </summary>
        public override ParamRange Range
        {
            // Until a range is assigned, each read overwrites the stored base range with the
            // knot-derived one, so the range keeps up with later knot edits. Setting UserRange
            // back to false brings that back on the next read.
            get
            {
                // calculate if user domain isn't set
                if (UserRange == false)
                    base.Range = DefaultRange;

                return base.Range;
            }

            // The base setter maps null to a new ParamRange, so assigning null still counts as a
            // user range.
            set
            {
                base.Range = value;
                UserRange = true;
            }
        }

        /// <summary>
        /// With knots [0, 0, 1, 2, 2] this gives a finite range [0, 2]. With no knots it falls back
        /// to a new ParamRange.
        /// </summary>
        private ParamRange DefaultRange
        {
            get
            {
                return Knots.Count > 0 ? new ParamRange(ParamRange.RangeType.Finite, Knots[0], Knots[Knots.Count - 1]) : new ParamRange();
            }
        }

        /// <summary> Determine if BCurve range has default values. </summary>
        public bool IsDefaultRange
        {
            get
            {
                // Reads the stored base range directly instead of Range, so this does not trigger
                // the recalculation in the Range getter. For an empty knot list it expects an
                // infinite range type.
                return Knots.Count == 0
                    ? base.Range.Type == ParamRange.RangeType.Infinite
                    : base.Range.Type == ParamRange.RangeType.Finite && Tolerance.AreEssentiallyEqual(base.Range.Low, Knots[0], Tolerance.Machine) && Tolerance.AreEssentiallyEqual(base.Range.High, Knots[Knots.Count - 1], Tolerance.Machine); ;
            }
        }

        public bool Equals(BCurve other)
        {
            if (other is null) 
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // base.Equals reads the virtual Range, so a curve without a user range is compared by
            // its knot-derived range. The lists are compared element by element and in order, and
            // UserRange itself is not compared.
            return base.Equals(other) 
                && Degree == other.Degree 
                && Knots.SequenceEqual(other.Knots) 
                && ControlPoints.SequenceEqual(other.ControlPoints) 
                && Weights.SequenceEqual(other.Weights);
        }

        public override bool Equals(object obj) => Equals(obj as BCurve);

        public override int GetHashCode() => base.GetHashCode() ^ Degree.GetHashCode() ^ Hashing.SequenceHash(Knots) ^ Hashing.SequenceHash(ControlPoints) ^ Hashing.SequenceHash(Weights);

        public static bool operator ==(BCurve left, BCurve right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(BCurve left, BCurve right) => !(left == right);

        public override void Validate()
        {
            base.Validate();

            if (Knots.Any(k => double.IsNaN(k) || double.IsInfinity(k)))
                throw new ValidateGeometryException("Knot value contains bad data.");

            if (ControlPoints.Any(c => c.IsValid is false))
                throw new ValidateGeometryException("Control point value contains bad data.");

            if (Weights.Any(w => double.IsNaN(w) || double.IsInfinity(w)))
                throw new ValidateGeometryException("Weight value contains bad data.");

            if (Degree < 1)
                throw new ValidateGeometryException("BCurve degree value must be at least one.");

            int orderP1 = Degree + 1;
            // Knot count must equal control points plus degree plus one. For example, degree 2
            // with 5 control points needs 8 knots.
            if (Knots.Count != ControlPoints.Count + orderP1)
                throw new ValidateGeometryException("BCurve number of knots must be equal to (number of control points) + (degree + 1)");

            // Pairs each knot with the next one, and equal neighbours are allowed. [0, 0, 1, 1]
            // passes and [0, 1, 0.5] fails. An empty or single-knot list produces no pairs and
            // passes.
            if (Knots.Zip(Knots.Skip(1), (a, b) => a.CompareTo(b) <= 0).All(b => b) == false)
                throw new ValidateGeometryException("BCurve knot values must be non-decreasing.");

            // An empty weight list is accepted. Otherwise there must be one weight per control
            // point.
            if (Weights.Count > 0)
            {
                if (Weights.Count != ControlPoints.Count)
                    throw new ValidateGeometryException("The number of BCurve weights must equal the number of control points.");
            }
        }

        private List<double> _knots = new List<double>();

        private List<Point3d> _controlPoints = new List<Point3d>();

        private List<double> _weights = new List<double>();
    }
}
