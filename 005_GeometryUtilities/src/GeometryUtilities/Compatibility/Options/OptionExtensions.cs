using Autodesk.GeometryUtilities.DX.Options;
using Autodesk.GeometryUtilities.Internal;
using System.Text.Json;

namespace Autodesk.GeometryUtilities.DX
{
    public static class OptionExtensions
    {
        public static string ProduceJsonOptions(this UploadOptions options)
        {
            var dtOpt = (options?.DesignTranslatorOptions) ?? new DesignTranslator.ProducerOptions();
            dtOpt.FileName = options?.FilenameOnly;
            return JsonSerializer.Serialize(dtOpt, ExchangeClient.JsonSerializerOptions);
        }

        public static string ConsumeJsonOptions(this DownloadOptions options)
        {
            var dtOpt = (options?.DesignTranslatorOptions) ?? new DesignTranslator.ConsumerOptions();
            return JsonSerializer.Serialize(dtOpt, ExchangeClient.JsonSerializerOptions);
        }

        internal static DesignTranslator.OptionDetailsLevel ToDTValue(this OptionDetailsLevel? value)
        {
            return value is null ? default : (DesignTranslator.OptionDetailsLevel)value;
        }

        internal static DesignTranslator.OBJConsumerOptions.Mode ToDTValue(this OBJDownloadOptions.OutputType? value)
        {
            return value is null ? default : (DesignTranslator.OBJConsumerOptions.Mode)value;
        }

        internal static DesignTranslator.GLTFConsumerOptions.Extension ToDTValue(this GLTFDownloadOptions.FileExtensionEnum? value)
        {
            return value is null ? default : (DesignTranslator.GLTFConsumerOptions.Extension)value;
        }

        internal static DesignTranslator.OBJProducerOptions.Hierarchy ToDTValue(this OBJUploadOptions.HierarchyType? value)
        {
            return value is null ? default : (DesignTranslator.OBJProducerOptions.Hierarchy)value;
        }

        internal static UnitType ToDTValue(this NativeInterop.UnitType? value)
        {
            return value is null ? default : (UnitType)value;
        }
    }
}
