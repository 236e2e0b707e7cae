using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// Mesh wrapper class
    /// </summary>
    public class Mesh : BinaryGeometry
    {
        /// <summary>
        /// The Data component as the Mesh data type
        /// </summary>
        /// <remarks>
        /// Overrides the <see cref="Components.Base.Data"/>
        /// </remarks>
        public new DX.Mesh Data
        {
            get => (DX.Mesh)base.Data;
            set => base.Data = value;
        }

        /// <summary>
        /// The Mesh has the static Type ID.
        /// </summary>
        public override TypeId TypeId => DXTypes.Ids.Mesh;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Mesh() : base() { }

        /// <summary>
        /// Constructor based on the JSON text, creates the Data component.
        /// </summary>
        /// <param name="json"></param>
        public Mesh(string json) : base(json) { }

        /// <summary>
        /// Constructor from parsed Json Token, creates the Data component.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public Mesh(string version, JToken jsonToken) : base(version, jsonToken) { }

        /// <summary>
        /// Parse from change set JSON
        /// </summary>
        /// <param name="jsonToken"></param>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // A fresh DX.Mesh is assigned before the base parse, so any earlier mesh is discarded
            // and the Data getter's cast holds while the base runs. Only the change-set path does
            // this reset.
            Data = new DX.Mesh();
            base.ParseChangeSetJSON(version, jsonToken);
        }
    }

    /// <summary>
    /// Array container of IO Mesh.
    /// </summary>
    class MeshArray : GeometryArray<Mesh>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MeshArray() : base() { }

        /// <summary>
        /// Parse to this container from the JSON token for a Geometry or Curve array.
        /// </summary>
        /// <param name="jsonToken"></param>
        /// <param name="propName"></param>
        public MeshArray(JToken jsonToken, string propName) : base(jsonToken, propName) { }

        /// <summary>
        /// Static accessor for the Geometry Container Property name
        /// </summary>
        public static string PropertyName => DXTypes.Ids.Mesh.FullArrayId;
    }
}
