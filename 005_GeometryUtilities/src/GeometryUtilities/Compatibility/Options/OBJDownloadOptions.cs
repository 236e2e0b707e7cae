namespace Autodesk.GeometryUtilities.DX.Options
{

    /// <summary>
    /// Download options for OBJ; FileExt is always ".obj" whatever FileSaveMode is.
    /// </summary>
    public class OBJDownloadOptions : DownloadOptions
    {
        public OBJDownloadOptions() : base(DataFormat.OBJ)
        {
        }

        /// <summary>
        /// Specifies an option for how the geometry is to be downloaded for OBJ format.
        /// </summary>
        public enum OutputType
        {
            /// <summary>
            /// Keep all objects in one file.
            /// </summary>
            OneFileForAll,

            /// <summary>
            /// Create a seperate file for each part intance.
            /// </summary>
            OneFilePerPartInstance
        }
        /// <summary>
        ///  Specifies whether to output one single file for all parts, or one file per part instance
        /// </summary>
        public OutputType? FileSaveMode { get; set; }

        /// <summary>
        /// Specify whether the geometry should be tessellated on the server or on the client module
        /// </summary>
        public bool? WantASMTessellation { get; set; }

        /// <summary>
        /// Specify whether to keep the face segments or find better edge loops
        /// </summary>
        public bool? WantKeepFaceSegments { get; set; }

        internal override string FileExt => ".obj";

        /// <summary>
        /// FileSaveMode is cast by number to the DesignTranslator OutputType, so member order here
        /// must match; null becomes that enum's zero value. The tessellation and face segment flags
        /// pass through, null included.
        /// </summary>
        internal override DesignTranslator.ConsumerOptions DesignTranslatorOptions =>
            new DesignTranslator.OBJConsumerOptions()
            {
                OutputFolder = OutputFolder,
                WantASMTessellation = WantASMTessellation,
                WantKeepFaceSegments = WantKeepFaceSegments,
                FileSaveMode = FileSaveMode.ToDTValue()
            };
    }
}
