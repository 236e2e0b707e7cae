using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A style info object.
    /// </summary>
    public class StyleInfo : IEquatable<StyleInfo>
    {
        
        /// <summary>
        /// Physical style identifier.
        /// </summary>
        public string RenderStyleId { get; set; }

        /// <summary>
        /// Color source type of the style.
        /// </summary>
        public ColorSourceType UsedFor { get; set; }

        /// <summary>
        /// Diffuse color of the style.
        /// </summary>
        public Color DiffuseColor { get; set; }

        /// <summary>
        /// Transparency factor of a style.
        /// </summary>
        public float? Transparency { get; set; }

        /// <summary>
        /// Determines if the specified <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/> is equal to the current <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/>
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/> to compare with the current <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/>.</param>
        public bool Equals(StyleInfo other)
        {
            // A null argument is never equal.
            if (other == null)
                return false;

            // The same instance is equal without touching the ids.
            if (ReferenceEquals(this, other))
                return true;

            // Only the style id counts, compared after trimming and lowering case, so " Steel "
            // equals "steel". UsedFor, DiffuseColor and Transparency are ignored.
            return RenderStyleId.Trim().ToLower() == other.RenderStyleId.Trim().ToLower();
        }

        /// <summary>
        /// Determines if the specified object is equal to the current <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/>.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to compare with the current <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/>.</param>
        public override bool Equals(object obj)
        {
            // An object that is not a StyleInfo becomes null and compares unequal.
            StyleInfo b = obj as StyleInfo;
            if (b == null)
                return false;

            return Equals(b);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo"/> object.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Normalizes the id exactly as Equals does, so equal styles hash alike. A null id
            // hashes to 0.
            return this.RenderStyleId == null ? 0 : this.RenderStyleId.Trim().ToLower().GetHashCode();
        }
    }
}
