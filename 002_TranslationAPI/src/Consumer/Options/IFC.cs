/*
 * Gathers the settings for IFC output and converts them into the JSON options object, adding an
 * output folder and a set of optional IFC choices to the base JSON. Every enum setting is nullable
 * and is written as its member name only when set, so unset choices are left out. OutputFolder is
 * required by both ToJSON and Validate; nothing else is checked.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System;

namespace Autodesk.DesignTranslator
{
    public class IFCConsumerOptions : ConsumerOptions
    {
        public enum ExchangeRequirementEnum
        {
            Undefined,
            Architecture,
            Structural,
            BuildingService
        }
        /// <summary>
        /// Left null, the ifc-exchange-requirement key is not written at all; setting Undefined
        /// still writes the string "Undefined".
        /// </summary>
        public ExchangeRequirementEnum? ExchangeRequirement { get; set; }


        public enum FileFormatEnum
        {
            SPF,
            XML2x3,
            ZIP
        }
        public FileFormatEnum? FileFormat { get; set; }
        public enum GeometryConversionEnum
        {
            NoConversion,
            AllToMesh,
            AllToFacetedBRep
        }
        /// <summary>
        /// MVD, Schema and GeometryConversion are independent settings; none is checked against the
        /// others before being written.
        /// </summary>
        public enum MVDEnum
        {
            CoordinationView20,
            /**< Ref view v1.0. */
            ReferenceView10,
            /**< Ref view v1.1. */
            ReferenceView11,
            /**< Ref view v1.2. */
            ReferenceView12
        }
        public MVDEnum? MVD { get; set; }
        public enum SchemaEnum
        {
            Version2x3,
            Version4,
            Version4x3
        }
        public SchemaEnum? Schema { get; set; }
        public GeometryConversionEnum? GeometryConversion { get; set; }
        public IFCConsumerOptions() : base()
        {
            this.Type = NativeInterop.Options.FormatType.IFC;
        }

        public bool? UseRevitToIFCParameterMapping { get; set; }

        public string? OutputFolder { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new JSONSerializeException("Output folder is required in consumer options.");
            json["output-folder"] = this.OutputFolder;

            // ToString on a nullable enum that has a value yields the member name, so Structural
            // is written as "Structural" and XML2x3 as "XML2x3".
            if (this.ExchangeRequirement.HasValue)
                json["ifc-exchange-requirement"] = this.ExchangeRequirement.ToString();

            if (this.FileFormat.HasValue)
                json["ifc-file-format"] = this.FileFormat.ToString();

            if (this.MVD.HasValue)
                json["ifc-mvd"] = this.MVD.ToString();

            if (this.Schema.HasValue)
                json["ifc-schema"] = this.Schema.ToString();

            if (this.GeometryConversion.HasValue)
                json["geometry-conversion"] = this.GeometryConversion.ToString();

            // Written as a JSON boolean through .Value, unlike the enum settings above, which are
            // written as strings.
            if (this.UseRevitToIFCParameterMapping.HasValue)
                json["revit-to-ifc-parameter-mapping"] = this.UseRevitToIFCParameterMapping.Value;


            return json;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new ValidationException("IFCConsumerOptions: property \"OutputFolder\" is required.");
        }
    }
}
