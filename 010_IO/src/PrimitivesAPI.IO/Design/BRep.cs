using Autodesk.GeometryUtilities.PrimitivesAPI.DX;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;
using System.Security;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// A BinaryGeometry instance that specifically holds a BRep.
    /// </summary>
    public class BRep : BinaryGeometry
    {
        public BRep()
        { }

        public BRep(string json) : base(json)
        { }

        public BRep(string version, JToken jsonToken) : base(version, jsonToken)
        { }

        /// <summary>
        /// Hides the base Data with the BRep type. Returns null when the stored data is not a
        /// DX.BRep.
        /// </summary>
        public new DX.BRep Data
        {
            get
            {
                return base.Data as DX.BRep;
            }
            set
            {
                base.Data = value;
            }
        }

        /// <summary>
        /// Returns the DXType of the underlying value. BGV always writes the specific typeid of the value.
        /// </summary>
        public override TypeId TypeId
        {
            get
            {
                return DXTypes.Ids.BRep;
            }
        }

        /// <summary>
        /// Specializes the base method to properly cast the *Data type.
        /// </summary>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // The base parse fills Data.ReferenceComp in place, so a fresh DX.BRep has to be set
            // first. Any data held before is discarded.
            Data = new DX.BRep();

            base.ParseChangeSetJSON(version, jsonToken);
        }
    }
}
