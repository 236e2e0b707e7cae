/*
 * Declares the read-write settings and logging call shared by conversions: an auth token, STEP
 * protocol and tolerance, mesh colour and category options, a geometry conversion mode, session
 * identity, output and log destinations, translator timeouts and retries, and the schema version.
 */
using System;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;

namespace Autodesk.GeometryUtilities.SDK
{
    public interface IContext
    {
        string AuthToken { get; set; }

        string STEPProtocol { get; set; }
        double STEPTolerance { get; set; }
        bool STEPFlattenAssembly { get; set; }
        string ASMVersion { get; set; }
        bool AddColorToTritonMesh { get; set; }
        bool WantAssetIdAsLabel { get; set; }
        /// <summary>
        /// Nullable, so null can mark the choice as unset apart from true or false.
        /// </summary>
        bool? UseDefaultCategoryMappingTable { get; set; }
        bool WantOpeningsInHierarchy { get; set; }
        GeometryConversionEnum GeometryConversion { get; set; }
        bool WantOverrideStyleWithMaterialStyle { get; set; }

        bool AllowMultiBodyStepToSMBTranslation { get; set; }
        float[] SVFViewData { get; set; }

        string ProductName { get; set; }
        string HostSessionId { get; set; }
        bool EnableADP { get; set; }
        bool RunInParallel { get; set; }

        string OutputDirectory { get; set; }
        LogLevel LogLevel { get; set; }
        LogTarget LogTarget { get; set; }
        string LogFile { get; set; }

        bool WantATFJournal { get; set; }
        bool DisableATFMultithread { get; set; }
        int TranslatorFileTimeoutPeriod { get; set; }
        int TranslatorFileRetryCount { get; set; }

        /// <summary>
        /// The exception defaults to null, so plain messages need no exception.
        /// </summary>
        void Log(LogLevel level, string message, Exception exception = null);

        public SchemaVersion Schema { get; set; }
    }
}
