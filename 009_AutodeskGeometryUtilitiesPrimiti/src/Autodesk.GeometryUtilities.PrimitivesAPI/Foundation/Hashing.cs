using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// Hash codes for the list members that the geometry types compare item by item in Equals.
    /// </summary>
    internal static class Hashing
    {
        /// <summary>
        /// A hash of the items in order; equal sequences give equal hashes.
        /// </summary>
        internal static int SequenceHash<T>(IEnumerable<T> items)
        {
            // Overflow wraps instead of throwing, even in checked builds. An empty sequence gives
            // 17, and order counts: [1, 2] and [2, 1] differ.
            unchecked
            {
                int hash = 17;
                foreach (var item in items)
                    hash = hash * 31 + EqualityComparer<T>.Default.GetHashCode(item);
                return hash;
            }
        }
    }
}
