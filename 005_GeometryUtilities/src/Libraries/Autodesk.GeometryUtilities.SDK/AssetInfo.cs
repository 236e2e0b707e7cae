using System;
using System.Collections.Generic;
using Google.Protobuf.Collections;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.Internal;

namespace Autodesk.GeometryUtilities.SDK
{
    /// <summary>
    /// One geometry to convert with Client.GeometriesToInternal or Client.InternalToGeometries: a file (Path) or an
    /// in-memory MeshAPI.Mesh (Geometry), and what the conversion gives back.
    /// </summary>
    [Obsolete("The GeometryUtilities.SDK Client and associated classes are obsolete. Please use the ConversionAPI Client class.")]
    public class AssetInfo
    {
        /// <summary>
        /// Asset id; an in-memory geometry is written to OutputDirectory/{Id}.ttmesh
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Source file (.stp, .step, .obj, .ifc, .smb, .ttmesh); with Geometry set, the .ttmesh file to read it from
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// In-memory geometry (a MeshAPI.Mesh)
        /// </summary>
        public Geometry Geometry { get; set; }

        public bool IsInMemoryGeometryObject => Geometry != null;

        internal SourceType SourceType
        {
            get
            {
                switch (System.IO.Path.GetExtension(Path ?? string.Empty).ToLower())
                {
                    case ".fdx": return SourceType.FDX;
                    case ".obj": return SourceType.OBJ;
                    case ".smb": return SourceType.SMB;
                    case ".stp":
                    case ".step": return SourceType.STEP;
                    case ".ttmesh": return SourceType.TTMESH;
                    case ".ifc": return SourceType.IFC;
                    default: return SourceType.UNKNOWN;
                }
            }
        }

        public BodyType BodyType =>
            Geometry is MeshAPI.Mesh || SourceType == SourceType.OBJ || SourceType == SourceType.TTMESH ? BodyType.MESH : BodyType.BREP;

        /// <summary>
        /// Format of the output, as Internal.ConvertOptions picks it: "smb", "ttmesh", "obj" or "stp"
        /// </summary>
        public string OutputFormat
        {
            get
            {
                if (string.IsNullOrEmpty(Path))
                    return IsInMemoryGeometryObject ? "ttmesh" : string.Empty;
                return ConvertOptions.GetOutputFormat(Path, null);
            }
        }

        /// <summary>
        /// Name of the output file in the output directory
        /// </summary>
        public string OutputFile =>
            (string.IsNullOrEmpty(Path) ? Id : System.IO.Path.GetFileNameWithoutExtension(Path)) + "." + OutputFormat;

        /// <summary>
        /// The output file written; null when none (or one a body, see SubAssetIdToOutputMap)
        /// </summary>
        public string OutputPath { get; set; }

        public bool IsSuccessfullyTranslated { get; set; }

        public string TranslationErrorMessage { get; set; }

        /// <summary>
        /// Units as schema ids (such as "autodesk.unit.unit:millimeters-1.0.1"); given ones override the source's
        /// </summary>
        public string LengthUnits { get; set; }

        public string DisplayLengthUnits { get; set; }

        public string DisplayAngleUnits { get; set; }

        /// <summary>
        /// Bodies of the source, and of the output
        /// </summary>
        public List<BodyInfo> BodyInfoList { get; set; }

        public List<BodyInfo> BodyInfoListFromTarget { get; set; }

        public List<StyleInfo> Styles { get; set; }

        public FDX.Proto.SubEntitySyles SubEntStyles { get; set; }

        /// <summary>
        /// Polygon styles of a mesh: one IdSet a style, and each face's index into them
        /// </summary>
        public FDX.Proto.IdSetSet PolygonStySetSet { get; set; }

        public MapField<ulong, ulong> PolygonStyleIndex { get; set; }

        /// <summary>
        /// Output file of each body of a multi-body source, by body id
        /// </summary>
        public Dictionary<string, string> SubAssetIdToOutputMap { get; set; }
    }
}
