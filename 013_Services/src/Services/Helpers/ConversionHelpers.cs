/*
 * Copies settings from a service request onto the two conversion clients and turns request asset
 * messages into SDK asset records. ApplyContext fills the ConversionAPI client, using
 * FormatHelpers for the STEP protocol and IFC enums, while ApplySDKContext fills the SDK client
 * with a smaller set of settings. Both leave a client setting as it was when the request's string
 * is empty or its timeout is not positive. BuildSDKAssetInfos rebuilds an asset's mesh through
 * MeshHelpers only when the message carries vertex data, and BuildExchangeUrl picks its host from
 * an environment variable.
 */
using Autodesk.GeometryUtilitiesService.Grpc;
using Autodesk.GeometryUtilities.ConversionAPI;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Google.Protobuf.Collections;
using ConvLogger = Autodesk.GeometryUtilities.ConversionAPI.Logger;
using GUSvc = Autodesk.GeometryUtilitiesService.Grpc;
using SDK = Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilitiesService.Services.Helpers;

public static class ConversionHelpers
{
    public static string BuildExchangeUrl(string collectionId, string exchangeId)
    {
        // An unset variable counts as "prod", and only a value equal to "stg" in any case selects
        // the staging host, so "STG" selects it and "dev" falls through to the production host.
        var env = System.Environment.GetEnvironmentVariable("DXSDKEnvironment") ?? "prod";
        var host = env.Equals("stg", StringComparison.OrdinalIgnoreCase)
            ? "developer-stg.api.autodesk.com"
            : "developer.api.autodesk.com";
        return $"https://{host}/exchange/v1/collections/{collectionId}/exchanges/{exchangeId}";
    }

    public static void ApplyContext(Client client, GUSvc.ConversionContext ctx)
    {
        if (!string.IsNullOrEmpty(ctx.OutputDirectory))
            client.Context.OutputDirectory = ctx.OutputDirectory;
        // Giving a log path also switches the logger to file output at Debug level; with no path,
        // the logger's target and level stay as they were.
        if (!string.IsNullOrEmpty(ctx.LogFilePath))
        {
            client.Context.Logger.LogFile = ctx.LogFilePath;
            client.Context.Logger.LogTarget = ConvLogger.Target.File;
            client.Context.Logger.LogLevel = ConvLogger.Level.Debug;
        }
        // From here on values are always copied, so a request that leaves a flag unset resets the
        // client to the message default instead of keeping the earlier setting.
        client.Context.RunInParallel = ctx.RunInParallel;
        if (ctx.TranslatorFileTimeoutPeriod > 0)
            client.Context.TranslatorFileTimeoutPeriod = ctx.TranslatorFileTimeoutPeriod;

        client.Context.Options.STEP.FlattenAssembly = ctx.StepFlattenAssembly;
        client.Context.Options.STEP.Protocol = FormatHelpers.ConvertStepProtocol(ctx.StepProtocol);
        client.Context.Options.Exchange.WantAssetIdAsLabel = ctx.ExchangeWantAssetIdAsLabel;
        client.Context.Options.Exchange.WantParameters = ctx.ExchangeWantParameters;
        client.Context.Options.IFC.GeometryConversion = FormatHelpers.ConvertIfcGeometryConversion(ctx.IfcGeometryConversion);
    }

    public static void ApplySDKContext(SDK.Client client, GUSvc.ConversionContext ctx)
    {
        // A null context leaves every SDK setting as it was.
        if (ctx is null) return;
        if (!string.IsNullOrEmpty(ctx.OutputDirectory))
            client.Context.OutputDirectory = ctx.OutputDirectory;
        if (!string.IsNullOrEmpty(ctx.LogFilePath))
        {
            client.Context.LogFile = ctx.LogFilePath;
            client.Context.LogTarget = SDK.LogTarget.File;
            client.Context.LogLevel = SDK.LogLevel.Debug;
        }
        client.Context.RunInParallel = ctx.RunInParallel;
        if (ctx.TranslatorFileTimeoutPeriod > 0)
            client.Context.TranslatorFileTimeoutPeriod = ctx.TranslatorFileTimeoutPeriod;

        client.Context.STEPFlattenAssembly = ctx.StepFlattenAssembly;
        client.Context.WantAssetIdAsLabel = ctx.ExchangeWantAssetIdAsLabel;
        // Set on every call, whatever the request holds.
        client.Context.DisableATFMultithread = true;
    }

    public static List<SDK.AssetInfo> BuildSDKAssetInfos(RepeatedField<GUSvc.AssetInfoMsg> assets)
    {
        var sdkAssets = new List<SDK.AssetInfo>();
        foreach (var proto in assets)
        {
            var sdkAssetInfo = new SDK.AssetInfo
            {
                Id = proto.Id ?? string.Empty,
                Path = proto.FilePath ?? string.Empty,
                DisplayAngleUnits = proto.DisplayAngleUnits ?? string.Empty,
                DisplayLengthUnits = proto.DisplayLengthUnits ?? string.Empty,
                LengthUnits = proto.LengthUnits ?? string.Empty
            };
            // Geometry stays unset for assets whose mesh has neither packed nor repeated vertices;
            // one record is added per message, in the same order.
            if (proto.MeshData is not null && HasMeshData(proto.MeshData))
                sdkAssetInfo.Geometry = MeshHelpers.ReconstructMesh(proto.MeshData);
            sdkAssets.Add(sdkAssetInfo);
        }
        return sdkAssets;
    }

    private static bool HasMeshData(GUSvc.MeshDataMsg md)
    {
        if (md.PackedVertices is not null && !md.PackedVertices.IsEmpty)
            return true;
        return md.Vertices.Count > 0;
    }
}
