/*
 * Holds an ordered list of curves that form one composite curve. It exposes the list for
 * enumeration and appending. Validate validates each member curve and also requires each member to
 * have a finite range. Circles whose range spans a full turn are rejected.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines a curve that is composed of a set of curves connected end-to-end. </summary>
    public class CompositeCurve : Curve, IEquatable<CompositeCurve>, IEnumerable<Curve>
    {
        public CompositeCurve() { }

        /// <summary> Collection of curves defining the composite curve. </summary>
        public List<Curve> Curves
        {
            get { return _curves; }
            set { _curves = value ?? new List<Curve>(); }
        }

        // Collection of curves that comprise the composite curve.
        private List<Curve> _curves = new List<Curve>();

        /// <summary>
        /// Appends to the end, so call order sets the order of the pieces.
        /// </summary>
        public void Add(Curve curve)
        {
            Curves.Add(curve);
        }

        public bool Equals(CompositeCurve other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Order-sensitive: the same curves in a different order are unequal.
            return base.Equals(other) && Curves.SequenceEqual(other.Curves);
        }

        public override bool Equals(object obj) => Equals(obj as CompositeCurve);

        public override int GetHashCode() => base.GetHashCode() ^ Hashing.SequenceHash(Curves);

        public static bool operator ==(CompositeCurve left, CompositeCurve right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(CompositeCurve left, CompositeCurve right) => !(left == right);

        public IEnumerator<Curve> GetEnumerator()
        {
            return Curves.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override void Validate()
        {
            base.Validate();
            foreach (Curve curve in Curves)
            {
                // Each member runs its own validation before the composite-level rules, so a
                // member's own error surfaces first.
                curve.Validate();

                if (curve.Range.Type != ParamRange.RangeType.Finite)
                    throw new ValidateGeometryException("Composite curve must be constructed from curves with finite ranges");

                // A circle with the default range of -π to π spans 2π and is rejected, while one
                // limited to 0 to π passes.
                if (curve is Circle circle && Math.Abs(circle.Range.High - circle.Range.Low) >= 2.0 * Math.PI)
                    throw new ValidateGeometryException("Composite curve must not be constructed from a circle with a with finite ranges less then 2 PI");
            }
        }
    }
}
