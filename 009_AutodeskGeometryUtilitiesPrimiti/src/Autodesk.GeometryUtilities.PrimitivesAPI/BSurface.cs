using System;
using System.Linq;
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a BSpline surface through a grid of control points. </summary>
    public class BSurface : Surface, IEquatable<BSurface>
    {
        /// <summary>
        /// Holds a degree, knots and a range for each of the u and v directions, over one flat list
        /// of control points and optional weights.
        /// </summary>
        public BSurface() { }

        /// <summary> BSpline parametric degree in the surface u parameter direction. </summary>
        public int UDegree { get; set; } = 1;

        /// <summary> Determine if a user-defined u domain has been set for this BSurface. </summary>
        public bool UserURange { get; set; } = false;

        private ParamRange DefaultURange
        {
            get { return UKnots.Count > 0 ? new ParamRange(ParamRange.RangeType.Finite, UKnots[0], UKnots[UKnots.Count - 1]) : new ParamRange(); }
        }

        /// <summary> Parameter interval over which the BSurface is defined in the u coordinate direction. </summary>
        public override ParamRange URange 
        { 
            // While UserURange is false, each read replaces the stored u range with the first and
            // last u knot, so editing UKnots moves URange. For example, UKnots [0, 0, 0.5, 1, 1]
            // give Finite [0, 1].
            get 
            {
                // calculate if user u domain isn't set
                if (UserURange == false)
                    base.URange = DefaultURange;

                return base.URange;
            }

            set
            {
                // The assigned range stays pinned until UserURange is reset to false.
                base.URange = value;
                UserURange = true;
            }
        }

        /// <summary>  BSpline knots in the surface u parameter direction. </summary>
        public List<double> UKnots
        {
            get { return _uKnots; }
            // Null becomes an empty list, so the knot, point and weight lists are never null.
            set { _uKnots = value ?? new List<double>(); }
        }

        /// <summary> Determine if BSurface u range has default values. </summary>
        public bool IsDefaultURange
        {
            // Reads base.URange without refreshing it from UKnots, so it reflects the last stored
            // value.
            get
            {
                return UKnots.Count == 0
                    ? base.URange.Type == ParamRange.RangeType.Infinite :
                      base.URange.Type == ParamRange.RangeType.Finite &&
                      Tolerance.AreEssentiallyEqual(base.URange.Low, UKnots[0], Tolerance.Machine) &&
                      Tolerance.AreEssentiallyEqual(base.URange.High, UKnots[UKnots.Count - 1], Tolerance.Machine);
            }
        }

        /// <summary> BSpline parametric degree in the surface v parameter direction. </summary>
        public int VDegree { get; set; } = 1;

        /// <summary> Determine if a user-defined v domain has been set for this BSurface. </summary>
        public bool UserVRange { get; set; } = false;

        private ParamRange DefaultVRange
        {
            get { return VKnots.Count > 0 ? new ParamRange(ParamRange.RangeType.Finite, VKnots[0], VKnots[VKnots.Count - 1]) : new ParamRange(); }
        }

        /// <summary> Parameter interval over which the BSurface is defined in the v coordinate direction. </summary>
        public override ParamRange VRange
        {
            // Same rule as URange, driven by VKnots and UserVRange.
            get 
            {
                // calculate if user v domain isn't set
                if (UserVRange == false)
                    base.VRange = DefaultVRange;

                return base.VRange;
            }
            set
            {
                base.VRange = value;
                UserVRange = true;
            }
        }

        /// <summary>  BSpline knots in the surface v parameter direction. </summary>
        public List<double> VKnots
        {
            get { return _vKnots; }
            set { _vKnots = value ?? new List<double>(); }
        }

        /// <summary> Determine if BSurface v range has default values. </summary>
        public bool IsDefaultVRange
        {
            get
            {
                // Like IsDefaultURange, this reads the stored v range without recomputing it.
                return VKnots.Count == 0
                    ? base.VRange.Type == ParamRange.RangeType.Infinite :
                      base.VRange.Type == ParamRange.RangeType.Finite &&
                      Tolerance.AreEssentiallyEqual(base.VRange.Low, VKnots[0], Tolerance.Machine) &&
                      Tolerance.AreEssentiallyEqual(base.VRange.High, VKnots[VKnots.Count - 1], Tolerance.Machine);
            }
        }

        /// <summary> Control points defining the BSpline surface. </summary>
        public List<Point3d> ControlPoints
        {
            get { return _controlPoints; }
            set { _controlPoints = value ?? new List<Point3d>(); }
        }

        /// <summary> BSurface weight values. </summary>
        public List<double> Weights
        {
            get { return _weights; }
            set { _weights = value ?? new List<double>(); }
        }

        public bool Equals(BSurface other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Degrees, knots, control points and weights compare exactly, element by element and
            // in order.
            return base.Equals(other) 
                && UDegree == other.UDegree 
                && VDegree == other.VDegree 
                && UKnots.SequenceEqual(other.UKnots) 
                && VKnots.SequenceEqual(other.VKnots) 
                && ControlPoints.SequenceEqual(other.ControlPoints) 
                && Weights.SequenceEqual(other.Weights);
        }

        public override bool Equals(object obj) => Equals(obj as BSurface);

        /// <summary>
        /// The hash depends on list contents, so it changes when any list is edited.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode() ^ UDegree.GetHashCode() ^ VDegree.GetHashCode() ^ Hashing.SequenceHash(UKnots) ^ Hashing.SequenceHash(VKnots) ^ Hashing.SequenceHash(ControlPoints) ^ Hashing.SequenceHash(Weights);

        public static bool operator ==(BSurface left, BSurface right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(BSurface left, BSurface right) => !(left == right);

        /// <summary>
        /// Checks finite data, degrees of at least one, non-decreasing knots in each direction and
        /// the weight count. The knot counts are not compared with the control point count or the
        /// degrees.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            if (UKnots.Any(k => double.IsNaN(k) || double.IsInfinity(k)))
                throw new ValidateGeometryException("uKnot value contains bad data.");

            if (VKnots.Any(k => double.IsNaN(k) || double.IsInfinity(k)))
                throw new ValidateGeometryException("vKnot value contains bad data.");

            if (ControlPoints.Any(c => c.IsValid is false))
                throw new ValidateGeometryException("Control point value contains bad data.");

            if (Weights.Any(w => double.IsNaN(w) || double.IsInfinity(w)))
                throw new ValidateGeometryException("Weight value contains bad data.");

            if (UDegree < 1)
                throw new ValidateGeometryException("BSurface u degree value must be at least one.");

            if (VDegree < 1)
                throw new ValidateGeometryException("BSurface v degree value must be at least one.");

            // Repeated knots pass, and empty or single-knot lists pass trivially.
            if (UKnots.Zip(UKnots.Skip(1), (a, b) => a.CompareTo(b) <= 0).All(b => b) == false)
                throw new ValidateGeometryException("BSurface u knot values must be non-decreasing.");

            if (VKnots.Zip(VKnots.Skip(1), (a, b) => a.CompareTo(b) <= 0).All(b => b) == false)
                throw new ValidateGeometryException("BSurface v knot values must be non-decreasing.");

            // An empty weight list skips the count check. Otherwise there must be one weight per
            // control point.
            if (Weights.Count > 0)
            {
                if (Weights.Count != ControlPoints.Count)
                    throw new ValidateGeometryException("The number of BSurface weights must equal the number of control points.");
            }
        }

        private List<double> _uKnots = new List<double>();

        private List<double> _vKnots = new List<double>();

        private List<Point3d> _controlPoints = new List<Point3d>();

        private List<double> _weights = new List<double>();
    }
}
