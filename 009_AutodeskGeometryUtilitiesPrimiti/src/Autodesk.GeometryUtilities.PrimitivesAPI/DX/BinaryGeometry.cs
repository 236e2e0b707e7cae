using System;
using System.IO;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    /// <summary>
    /// A binary geometry object.
    /// </summary>
    public abstract class BinaryGeometry : DXEntity, IEquatable<BinaryGeometry>
    {
        /// <summary>
        /// Reference geometry component.
        /// </summary>
        public BinaryReferenceComponent ReferenceComp { get; } = new BinaryReferenceComponent();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BinaryGeometry() { }

        /// <summary>
        /// Gets or sets the path to the file containing data, e.g. represented using BREP or FTF.
        /// </summary>
        /// <value>Path to file.</value>
        public string Path { get; set; }

        /// <summary>
        /// Id of the geometry.
        /// </summary>
        public string Id { get; set; }

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified <see cref="BinaryGeometry"/> is equal to the current <see cref="BinaryGeometry"/>.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other <see cref="BinaryGeometry"/> to compare with the current <see cref="BinaryGeometry"/>.</param>
        public bool Equals(BinaryGeometry other)
        {
            // A null argument is never equal.
            if (other is null)
                return false;
            // The same instance is equal without comparing paths.
            if (ReferenceEquals(this, other))
                return true;
            // Equality rests on Path alone. Id, ReferenceComp and base state are not compared, so
            // two geometries with the same Path but different Ids are equal. The string comparison
            // is ordinal and case-sensitive, and two null paths compare equal.
            return Path == other.Path;
        }

        /// <summary>
        /// Determines if the specified object is equal to the current <see cref="BinaryGeometry"/>.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to compare with the current <see cref="BinaryGeometry"/>.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as BinaryGeometry);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="BinaryGeometry"/>.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // A null Path adds 0 to the combined hash.
            return base.GetHashCode() ^ (Path?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Determines if the 2 specified <see cref="BinaryGeometry"/> objects are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left <see cref="BinaryGeometry"/>.</param>
        /// <param name="right">Right <see cref="BinaryGeometry"/>.</param>
        public static bool operator ==(BinaryGeometry left, BinaryGeometry right)
        {
            // The `is null` test does not re-enter this operator. Two nulls are equal, and null
            // against non-null is not.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified <see cref="BinaryGeometry"/> objects are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left <see cref="BinaryGeometry"/>.</param>
        /// <param name="right">Right <see cref="BinaryGeometry"/>.</param>
        public static bool operator != (BinaryGeometry left, BinaryGeometry right)
        {
            // Defined through == so the two operators cannot disagree.
            return !(left == right);
        }

        #endregion

        /// <summary>
        /// Validates the object.
        /// </summary>
        public override void Validate()
        {
            // Base validation runs first, so its errors are reported before a missing file.
            base.Validate();
            // Only the BRep and Mesh types require the file to exist. Other binary geometry skips
            // the check.
            if (this is BRep || this is Mesh)
            {
                // File.Exists returns false for a null or empty Path, for a missing file, and for
                // a file that cannot be accessed. Each of these throws here.
                if (!File.Exists(this.Path))
                    throw new ValidateGeometryException("Binary geometry file (" + Path + ") not found.");
            }
        }
    }

}
