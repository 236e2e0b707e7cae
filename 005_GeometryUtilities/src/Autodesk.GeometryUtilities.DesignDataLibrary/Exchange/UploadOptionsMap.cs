/*
 * Maps each data format to the options used when uploading a file of that format, preset with
 * default options for STEP, OBJ and IFC. Its indexer hides the Dictionary one, so reading an
 * unmapped format such as GLTF or Unknown throws DataFormatNotSupportedException, and storing null
 * throws InternalException.
 */
using Autodesk.GeometryUtilities.DX.Options;
using System.Collections.Generic;
using Autodesk.GeometryUtilities.Internal;


namespace Autodesk.GeometryUtilities.Internal
{
    internal class UploadOptionsMap : Dictionary<Autodesk.GeometryUtilities.DX.DataFormat, UploadOptions>, Autodesk.GeometryUtilities.DX.IUploadOptionsMap
    {
        public UploadOptionsMap() : base()
        {
            this[Autodesk.GeometryUtilities.DX.DataFormat.STEP] = new STEPUploadOptions();
            this[Autodesk.GeometryUtilities.DX.DataFormat.OBJ] = new OBJUploadOptions();
            this[Autodesk.GeometryUtilities.DX.DataFormat.IFC] = new IFCUploadOptions();
        }

        public new UploadOptions this[Autodesk.GeometryUtilities.DX.DataFormat dataFormat]
        {
            get
            {
                if (!this.ContainsKey(dataFormat))
                    throw new Autodesk.GeometryUtilities.DX.DataFormatNotSupportedException("Format " + dataFormat + " not supported for upload.");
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
