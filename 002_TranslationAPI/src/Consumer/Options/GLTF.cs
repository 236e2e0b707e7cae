/*
 * Collects the output folder and file kind for glTF output and builds the JSON options from them
 * on top of the base ToJSON result. ToJSON needs both a non-blank OutputFolder and a set
 * FileExtension, while Validate checks only the folder.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System;

namespace Autodesk.DesignTranslator
{
    public class GLTFConsumerOptions : ConsumerOptions
    {
        public GLTFConsumerOptions() : base()
        {
            this.Type = NativeInterop.Options.FormatType.GLTF;
        }
        public string? OutputFolder { get; set; }
        public enum FileExtensionEnum
        {
            GLTF,
            GLB
        }
        /// <summary>
        /// Nullable so an unset choice can be detected; ToJSON throws rather than picking a
        /// default.
        /// </summary>
        public FileExtensionEnum? FileExtension { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new JSONSerializeException("Output folder is required in consumer options.");
            json["output-folder"] = this.OutputFolder;

            if (this.FileExtension is  null)
                throw new JSONSerializeException("File extension is required in consumer options.");

            // The enum name is lowered and given a leading dot, so GLB becomes ".glb" and GLTF
            // becomes ".gltf".
            json["file-extension"] = "."  + this.FileExtension.ToString().ToLower();
            return json;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new ValidationException("GLTFConsumerOptions: property \"OutputFolder\" is required.");
        }
    }
}
