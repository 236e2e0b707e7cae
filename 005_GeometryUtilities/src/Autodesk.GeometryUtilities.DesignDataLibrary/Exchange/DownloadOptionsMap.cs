/*
 * Maps each data format to the options used when downloading in that format, filled at
 * construction with default options for STEP, OBJ, SVF and GLTF.
 */
using Autodesk.GeometryUtilities.DX.Options;
using System.Collections.Generic;
using Autodesk.GeometryUtilities.Internal;


namespace Autodesk.GeometryUtilities.Internal
{
    internal class DownloadOptionsMap : Dictionary<Autodesk.GeometryUtilities.DX.DataFormat, DownloadOptions>, Autodesk.GeometryUtilities.DX.IDownloadOptionsMap
    {
        public DownloadOptionsMap() : base()
        {
            this[Autodesk.GeometryUtilities.DX.DataFormat.STEP] = new STEPDownloadOptions();
            this[Autodesk.GeometryUtilities.DX.DataFormat.OBJ] = new OBJDownloadOptions();
            this[Autodesk.GeometryUtilities.DX.DataFormat.SVF] = new SVFDownloadOptions();
            this[Autodesk.GeometryUtilities.DX.DataFormat.GLTF] = new GLTFDownloadOptions();
        }

        /// <summary>
        /// Hides the Dictionary indexer so that an unmapped format such as IFC throws
        /// DataFormatNotSupportedException and null values are refused; this applies only through a
        /// DownloadOptionsMap-typed reference, because a Dictionary-typed reference reaches the
        /// base indexer.
        /// </summary>
        public new DownloadOptions this[Autodesk.GeometryUtilities.DX.DataFormat dataFormat]
        {
            get
            {
                if (!this.ContainsKey(dataFormat))
                    throw new Autodesk.GeometryUtilities.DX.DataFormatNotSupportedException("Format " + dataFormat + " not supported for download.");
                return base[dataFormat];
            }
            set
            {
                if (value == null)
                    throw new Autodesk.GeometryUtilities.DX.InternalException("Null options packet is invalid.");
                base[dataFormat] = value;
            }
        }
    }
}
