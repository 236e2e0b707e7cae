using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    /// <summary>
    /// A DXFormatEntity.
    /// </summary>
    public abstract class DXEntity : Geometry, IEquatable<DXEntity>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DXEntity()
        {
        }

        /// <summary>
        /// Determines if the specified entity is equal to the current entity.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other entity to compare with the current entity.</param>
        public bool Equals(DXEntity other)
        {
            // Any non-null DXEntity counts as equal at this level. Derived types add their own
            // field comparisons.
            return other != null;
        }

        /// <summary>
        /// Determines if the specified object is equal to the current entity.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to compare with the current entity.</param>
        public override bool Equals(object obj)
        {
            // An object that is not a DXEntity becomes null and so compares unequal.
            return Equals(obj as DXEntity);
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
        }
    }
}
