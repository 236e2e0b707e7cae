using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Defines an abstract base class for curve geometry. </summary>
    public abstract class Curve : Geometry, IEquatable<Curve>
    {
        /// <summary>
        /// Base for all curves. It holds the parameter range shared by every curve type.
        /// </summary>
        public Curve() { }

        /// <summary> Parameter interval over which the curve is defined. Parameter values outside this range are not elements of the domain of the curve. </summary>
        public virtual ParamRange Range 
        {
            get { return _range; }
            // Null becomes new ParamRange(), so the stored range is never null.
            set { _range = value ?? new ParamRange(); }
        }

        public bool Equals(Curve other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            
            // Compares only Range. Derived types add their own fields on top of this.
            return Range.Equals(other.Range);
        }

        public override bool Equals(object obj) => Equals(obj as Curve);

        public override int GetHashCode() => Range.GetHashCode();

        public override void Validate()
        {
            base.Validate();

            if (Range.IsValid is false)
                throw new ValidateGeometryException("Curve range data is invalid.");
        }

        private ParamRange _range = new ParamRange();
    }
}
