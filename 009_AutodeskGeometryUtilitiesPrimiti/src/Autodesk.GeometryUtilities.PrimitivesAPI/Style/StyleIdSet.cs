using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A styleid sets object.
    /// </summary>
    public class StyleIdSet
    {
        /// <summary>
        /// Style id's
        /// </summary>
        public HashSet<string> StyleIds = new HashSet<string>();
    }
}
