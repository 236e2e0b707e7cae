/*
 * Holds the Inventor source files and the open and export settings for the Inventor file producer,
 * and serializes them into the JSON options object built on the base ToJSON result. ToJSON
 * requires at least one source, writes each nullable setting only when set, and flattens
 * ProductIdentifier into a nested object of strings. Validate requires a non-empty Sources list
 * and checks each file in order, throwing at the first that does not exist or that
 * Utilities.ToDataFormat does not classify as an Inventor file.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.DesignTranslator
{
    public class InventorFileProducerOptions : ProducerOptions
    {
        public List<Source> Sources { get; set; } = new List<Source>();

        public InventorFileProducerOptions() : base()
        {
            this.Type = FormatType.InventorFile;
        }

        /// <summary>
        /// Keeps the caller's list itself instead of the default empty one; a null argument leaves
        /// Sources null and fails both ToJSON and Validate.
        /// </summary>
        public InventorFileProducerOptions(List<Source> sources) : base()
        {
            this.Type = FormatType.InventorFile;
            this.Sources = sources;
        }

        public bool? ProduceFileForComponent { get; set; }
        public bool? ExportOverrideBodyUnderAssembly { get; set; }
        public bool? OpenAssemblyUnderExpressMode { get; set; }
        public bool? OpenLastActiveModelState { get; set; }
        /// <summary>
        /// Written as a plain JSON number; no range is checked here.
        /// </summary>
        public int? SatFileVersion { get; set; }
        public string? InventorProjectFile { get; set; }
        public enum SourceGeometryOptionsEnum
        {
            PreciseGeometry,
            BodyMesh,
            FaceMesh,
            PreciseGeometryAndBodyMesh
        }

        /// <summary>
        /// Written as the member name, so PreciseGeometryAndBodyMesh is sent as the string
        /// "PreciseGeometryAndBodyMesh".
        /// </summary>
        public SourceGeometryOptionsEnum? SourceGeometryOptions { get; set; }

        public string? ServerManifestFile { get; set; }


        public ProductIdentifier? ProductIdentifier { get; set; }


        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (this.Sources == null || this.Sources.Count == 0)
                throw new JSONSerializeException("Options must contain at least one source file.");
            json["sources"] = Utilities.ToJArray(this.Sources);
            

            if (this.ProduceFileForComponent.HasValue)
                json["produce-file-for-component"] = this.ProduceFileForComponent;

            if (this.ExportOverrideBodyUnderAssembly.HasValue)
                json["export-override-body-under-assembly"] = this.ExportOverrideBodyUnderAssembly;

            if (this.OpenAssemblyUnderExpressMode.HasValue)
                json["open-assembly-under-express-mode"] = this.OpenAssemblyUnderExpressMode;

            if (this.OpenLastActiveModelState.HasValue)
                json["open-last-active-model-state"] = this.OpenLastActiveModelState;

            if (this.SatFileVersion.HasValue)
                json["sat-file-version"] = this.SatFileVersion;

            // The project and manifest paths are skipped only when null; an empty string is still
            // written, and neither path is checked for existence in Validate.
            if (this.InventorProjectFile != null)
                json["inventor-project-file"] = this.InventorProjectFile;

            if (this.SourceGeometryOptions.HasValue)
                json["source-geometry-options"] = this.SourceGeometryOptions.ToString();

            if (this.ServerManifestFile != null)
                json["server-manifest-file"] = this.ServerManifestFile;

            // Each of the four members is written as its ToString text under a hyphenated key,
            // giving a nested object under product-identifier.
            if (this.ProductIdentifier != null)
            {
                json["product-identifier"] = new JObject
                {
                    { "line-code", this.ProductIdentifier.LineCode.ToString() },
                    { "release", this.ProductIdentifier.Release.ToString() },
                    { "language", this.ProductIdentifier.Language.ToString() },
                    { "command-name", this.ProductIdentifier.CommandName.ToString() }
                };
            }

            return json;
        }

        public override void Validate()
        {
            if (this.Sources == null || this.Sources.Count == 0)
                throw new ValidationException("InventorFileProducerOptions: property \"Sources\" is required.");

            foreach (var source in this.Sources)
            {
                // File.Exists returns false rather than throwing for an empty or malformed path,
                // so such names are reported through this message; relative names resolve against
                // the current directory.
                if (!File.Exists(source.Name))
                    throw new ValidationException($"InventorFileProducerOptions: cannot find file \"{source.Name}\"");

                if (Utilities.ToDataFormat(source.Name) != FormatType.InventorFile)
                    throw new ValidationException($"InventorFileProducerOptions: file \"{source.Name}\" does not appear to be an Inventor file.");
            }
        }
    }
}
