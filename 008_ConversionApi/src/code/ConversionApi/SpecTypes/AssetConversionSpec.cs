using System.Linq;
using System.IO;

using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Asset conversion spec gets used for all file (or asset) conversions.  Handles conversions of source files from disk to target files on disk.
    /// currently handles Geometry and Domain conversions, but not texture (yet).
    /// </summary>
    public class AssetConversionSpec : ConversionSpec
    {
        #region Public ConversionAPI

        /// <summary>
        /// The source to convert. Can be a file or an instance.
        /// </summary>
        public SourceSpec Source { get; set; }

        /// <summary>
        /// The output file name. Uses the source file name, if present.
        /// </summary>
        public override string OutputFile
        {
            get
            {
                // Stays empty when Source is null. A file source gives its base name plus the
                // target suffix: "…/part.stp" gives "part" followed by the suffix. Other sources
                // use their ID.
                string filename = string.Empty;

                if (Source != null)
                {
                    FileSourceSpec fileSource = Source as FileSourceSpec;
                    if (fileSource != null)
                    {
                        filename = System.IO.Path.GetFileNameWithoutExtension(fileSource.Path) + Extensions.FileSuffixFromFormat(TargetFormat);
                    }
                    else
                    {
                        filename = Source.ID + Extensions.FileSuffixFromFormat(TargetFormat);
                    }
                }

                return filename;
            }
        }

        #endregion

        #region Internal ConversionAPI

        /// <summary>
        /// Validates this model information data. Only called from the top level ConversionSpecs, such
        /// as AssetConversionSpec.  Using a Duck type (and/or Shape Polymorphism).
        /// </summary>
        /// <param name="context">The fill context of the operation.</param>
        /// <exception cref="SourceDataException">Source exception thrown for one of several scenarios.</exception>
        internal override void Validate(FullContext context)
        {
            // InstanceSpec is rejected here because instances are only accepted nested inside a
            // GroupSpec.
            if (Source == null)
            {
                throw new SourceDataException("Asset conversion spec contains no source data.");
            }
            else if (Source is InstanceSpec)
            {
                throw new InvalidInstanceSpecException("Instance source specs are not allowed at the top level.");
            }

            // A fresh id set per spec means duplicate IDs are only caught within one spec's tree,
            // not across the specs of one call.
            SourceSpecSet idSet = new SourceSpecSet();
            Source.Validate(context, TargetFormat, false, idSet);
        }

        internal bool IsGeometryConversion
        {
            get
            {
                // Source must be non-null. Mesh or BRep on either the source or the target side
                // makes this a geometry conversion.
                var isGeometryType =    Source.SourceFormat == DataFormat.Mesh  || 
                                        Source.SourceFormat == DataFormat.BRep  || 
                                        TargetFormat == DataFormat.Mesh         || 
                                        TargetFormat == DataFormat.BRep;

                return isGeometryType;
            }
        }
        #endregion
    }

}
