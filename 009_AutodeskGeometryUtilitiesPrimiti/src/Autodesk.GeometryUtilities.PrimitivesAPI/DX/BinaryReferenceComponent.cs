using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    /// <summary>
    /// Reference to a range of bytes of a binary geometry file.
    /// </summary>
    public class BinaryReferenceComponent : Base, IEquatable<BinaryReferenceComponent>
    {
        /// <summary>
        /// Id of the referenced binary.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Revision of the referenced binary.
        /// </summary>
        public string Revision { get; set; }

        /// <summary>
        /// First byte of the range.
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// End of the range.
        /// </summary>
        public int End { get; set; }

        /// <summary>
        /// True when the reference names no binary.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Id);

        public bool Equals(BinaryReferenceComponent other)
        {
            if (other is null)
                return false;
            return Id == other.Id && Revision == other.Revision && Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BinaryReferenceComponent);
        }

        public override int GetHashCode() => HashCode.Combine(Id, Revision, Start, End);

        public static bool operator ==(BinaryReferenceComponent left, BinaryReferenceComponent right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(BinaryReferenceComponent left, BinaryReferenceComponent right)
        {
            return !(left == right);
        }
    }
}
