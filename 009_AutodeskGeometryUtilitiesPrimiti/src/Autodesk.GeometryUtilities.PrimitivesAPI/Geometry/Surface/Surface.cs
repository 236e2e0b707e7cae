using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// Base class representing a surface.
    /// </summary>
    public abstract class Surface : Geometry, IEquatable<Surface>
    {
        /// <summary>
        /// Never null: the setters replace null with a new ParamRange.
        /// </summary>
        private ParamRange _uRange = new ParamRange();
        private ParamRange _vRange = new ParamRange();

        /// <summary>
        /// Initializes a new instance of the <see cref="Geometry.Surface.Surface"/> class.
        /// </summary>
        public Surface() { }

        /// <summary>
        /// Gets or sets the u range.
        /// </summary>
        /// <value>U range.</value>
        public virtual ParamRange URange
        {
            get { return _uRange; }
            // Null becomes a default ParamRange, so the range is never null.
            set { _uRange = value ?? new ParamRange(); }
        }

        /// <summary>
        /// Gets or sets the v range.
        /// </summary>
        /// <value>V range.</value>
        public virtual ParamRange VRange
        {
            get { return _vRange; }
            // Null becomes a default ParamRange, so the range is never null.
            set { _vRange = value ?? new ParamRange(); }
        }

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified surface is equal to the current surface.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other surface to comparae with the current surface.</param>
        public bool Equals(Surface other)
        {
            // A null argument is never equal.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Compares only the two ranges. Derived types call this through base.Equals and add
            // their own fields.
            return URange.Equals(other.URange) &&
                    VRange.Equals(other.VRange);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current surface.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to comparae with the current surface.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as Surface);
        }

        /// <summary>
        /// Serves as a hash function for a surface.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Hashes the same two ranges that Equals compares.
            return URange.GetHashCode() ^ VRange.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Validates the object.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            // Ranges are checked after base validation and before any derived checks.
            if (!URange.IsValid)
                throw new ValidateGeometryException("Surface u range data is invalid.");
            if (!VRange.IsValid)
                throw new ValidateGeometryException("Surface v range data is invalid.");
        }
    }
}
