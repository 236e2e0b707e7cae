namespace Autodesk.GeometryUtilities.DX.Options
{

    public class GLTFDownloadOptions : DownloadOptions
    {
        /// <summary>
        /// Specifies the file extension used when the geometry is downloaded in glTF format.
        /// </summary>
        public enum FileExtensionEnum
        {
            /// <summary>
            /// GLTF
            /// </summary>
            GLTF,

            /// <summary>
            /// GLB
            /// </summary>
            GLB,
        }
        public GLTFDownloadOptions() : base(DataFormat.GLTF)
        {
        }

        /// <summary>
        /// Only GLB gives ".glb"; GLTF and a null FileExtension both give ".gltf".
        /// </summary>
        internal override string FileExt => FileExtension == FileExtensionEnum.GLB ? ".glb" : ".gltf";

        /// <summary>
        /// Builds a new options object on each read; a null FileExtension becomes the zero value of
        /// the DesignTranslator enum.
        /// </summary>
        internal override DesignTranslator.ConsumerOptions DesignTranslatorOptions =>
            new DesignTranslator.GLTFConsumerOptions()
            {
                OutputFolder = OutputFolder,
                FileExtension = FileExtension.ToDTValue()
            };

        public FileExtensionEnum? FileExtension { get; set; } = FileExtensionEnum.GLTF;
    }
}
