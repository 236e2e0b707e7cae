/*
 * Serializes upload and download options to JSON through their translator option objects, and maps
 * this library's nullable enums onto the translator's enums.
 */
using Autodesk.GeometryUtilities.DX.Options;
using Autodesk.GeometryUtilities.Internal;
using System.Text.Json;

namespace Autodesk.GeometryUtilities.DX
{
    public static class OptionExtensions
    {
        public static string ProduceJsonOptions(this UploadOptions options)
        {
            // A null options object gives a null dtOpt, which is serialized as JSON null.
            // Serializing as object writes the properties of the runtime subtype, not only those
            // of the base type.
            var dtOpt = options?.DesignTranslatorOptions;
            return JsonSerializer.Serialize<object>(dtOpt, ExchangeClient.JsonSerializerOptions);
        }

        public static string ConsumeJsonOptions(this DownloadOptions options)
        {
            var dtOpt = options?.DesignTranslatorOptions;
            return JsonSerializer.Serialize<object>(dtOpt, ExchangeClient.JsonSerializerOptions);
        }

        internal static DesignTranslator.OBJConsumerOptions.OutputType ToDTValue(this OBJDownloadOptions.OutputType? value)
        {
            // Null maps to the target enum's zero default. Otherwise the cast keeps the underlying
            // number, so both enums must order their members the same way.
            return value is null ? default : (DesignTranslator.OBJConsumerOptions.OutputType)value;
        }

        internal static DesignTranslator.GLTFConsumerOptions.FileExtensionEnum ToDTValue(this GLTFDownloadOptions.FileExtensionEnum? value)
        {
            return value is null ? default : (DesignTranslator.GLTFConsumerOptions.FileExtensionEnum)value;
        }

        internal static DesignTranslator.OBJProducerOptions.HierarchyType ToDTValue(this OBJUploadOptions.HierarchyType? value)
        {
            return value is null ? default : (DesignTranslator.OBJProducerOptions.HierarchyType)value;
        }

        /// <summary>
        /// The same cast rule holds here: an unset unit becomes the native enum's default value.
        /// </summary>
        internal static NativeInterop.UnitType ToDTValue(this UnitType? value)
        {
            return value is null ? default : (NativeInterop.UnitType)value;
        }
    }
}
