using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A subentity style object.
    /// </summary>
    public class SubEntityStyles
    {
        /// <summary>
        /// Never null: the setter replaces null with an empty dictionary.
        /// </summary>
        private Dictionary<string, StyleIdSet> _subEntityStylesMap = new Dictionary<string, StyleIdSet>();

        /// <summary>
        /// Gets or sets the sub entity style map.
        /// </summary>
        /// <value>The sub entity style map.</value>
        public Dictionary<string, StyleIdSet> SubEntityStylesMap
        {
            get { return _subEntityStylesMap; }
            // Null becomes an empty map, so Count always returns a number instead of throwing.
            set { _subEntityStylesMap = value ?? new Dictionary<string, StyleIdSet>(); }
        }

        /// <summary>
        /// Count of subentity styles.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get { return SubEntityStylesMap.Count; } }
    }
}
