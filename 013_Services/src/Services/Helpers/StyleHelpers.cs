/*
 * Converts SDK translation output into gRPC body and style messages. Body lists are copied from
 * SDK results, or for file targets read back by asking the conversion client for the target file's
 * source bodies. Styles come either from a target spec or from a mesh through
 * MeshUtils.GetStylesAndIndexMapping. The public methods come in overloads for AssetResultMsg and
 * ConversionResult that share private helpers, and every path appends to the message's repeated
 * fields, so a second call adds duplicate entries. The AssetResultMsg mesh path stores the
 * face-to-style map and serialized id sets directly, while the other mesh path turns the map into
 * an extra body with one style per face.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.GeometryUtilities.ConversionAPI;
using Autodesk.GeometryUtilities.MeshAPI;
using FDX.Proto;
using Google.Protobuf;
using Google.Protobuf.Collections;
using AssetInfo = Autodesk.GeometryUtilities.SDK.AssetInfo;
using MeshUtils = Autodesk.GeometryUtilities.SDK.MeshUtils;
using SdkBodyInfo = Autodesk.GeometryUtilities.SDK.BodyInfo;
using GrpcAssetResultMsg = Autodesk.GeometryUtilitiesService.Grpc.AssetResultMsg;
using GrpcBodyInfoMsg = Autodesk.GeometryUtilitiesService.Grpc.BodyInfoMsg;
using GrpcConversionResult = Autodesk.GeometryUtilitiesService.Grpc.ConversionResult;
using GrpcStyleInfoMsg = Autodesk.GeometryUtilitiesService.Grpc.StyleInfoMsg;
using MeshStyleInfo = Autodesk.GeometryUtilities.PrimitivesAPI.StyleInfo;
using StyleIdSet = Autodesk.GeometryUtilities.PrimitivesAPI.StyleIdSet;

namespace Autodesk.GeometryUtilitiesService.Services.Helpers
{
  public static class StyleHelpers
  {
    /// <summary>
    /// Copies both SDK body lists and skips a null list. A null BodyId becomes empty, and the SDK
    /// body type enum is sent as its integer value.
    /// </summary>
    public static void PopulateBodyInfoFromSDKResult(
      GrpcAssetResultMsg msg,
      AssetInfo sdkResult)
    {
      if (sdkResult.BodyInfoList != null)
      {
        foreach (SdkBodyInfo bodyInfo in sdkResult.BodyInfoList)
          msg.BodyInfoList.Add(new GrpcBodyInfoMsg()
          {
            Id = bodyInfo.BodyId ?? string.Empty,
            BodyType = (int) bodyInfo.Type
          });
      }
      if (sdkResult.BodyInfoListFromTarget == null)
        return;
      foreach (SdkBodyInfo bodyInfo in sdkResult.BodyInfoListFromTarget)
        msg.BodyInfoListFromTarget.Add(new GrpcBodyInfoMsg()
        {
          Id = bodyInfo.BodyId ?? string.Empty,
          BodyType = (int) bodyInfo.Type
        });
    }

    public static void PopulateBodyInfoFromSDKResult(
      GrpcConversionResult result,
      AssetInfo sdkResult)
    {
      if (sdkResult.BodyInfoList != null)
      {
        foreach (SdkBodyInfo bodyInfo in sdkResult.BodyInfoList)
          result.BodyInfoList.Add(new GrpcBodyInfoMsg()
          {
            Id = bodyInfo.BodyId ?? string.Empty,
            BodyType = (int) bodyInfo.Type
          });
      }
      if (sdkResult.BodyInfoListFromTarget == null)
        return;
      foreach (SdkBodyInfo bodyInfo in sdkResult.BodyInfoListFromTarget)
        result.BodyInfoListFromTarget.Add(new GrpcBodyInfoMsg()
        {
          Id = bodyInfo.BodyId ?? string.Empty,
          BodyType = (int) bodyInfo.Type
        });
    }

    /// <summary>
    /// Adds styles only when the SDK result's Geometry is a Mesh. The asset ID appears only in the
    /// warning text.
    /// </summary>
    public static void PopulateStylesFromSDKResult(
      GrpcAssetResultMsg msg,
      AssetInfo sdkResult)
    {
      Mesh mesh = sdkResult.Geometry as Mesh;
      if (mesh == null)
        return;
      StyleHelpers.AppendMeshStyles(msg.BodyInfoList, mesh, msg.Id);
    }

    public static void PopulateStylesFromSDKResult(
      GrpcConversionResult result,
      AssetInfo sdkResult)
    {
      Mesh mesh = sdkResult.Geometry as Mesh;
      if (mesh == null)
        return;
      StyleHelpers.AppendMeshStyles(result.BodyInfoList, mesh, result.AssetId);
    }

    /// <summary>
    /// For ConversionResult the per-face mapping becomes an extra body entry, whereas the
    /// AssetResultMsg overload below stores the raw map and id sets instead.
    /// </summary>
    public static void PopulateStylesFromMesh(GrpcConversionResult result, Mesh mesh) => StyleHelpers.AppendMeshStyles(result.BodyInfoList, mesh, result.AssetId);

    public static void PopulateStylesFromMesh(GrpcAssetResultMsg msg, Mesh mesh) => StyleHelpers.AppendMeshStylesDirect(msg, mesh);

    public static void PopulateBodyInfoFromTarget(
      GrpcAssetResultMsg msg,
      FileTargetSpec fileTarget,
      Client client)
    {
      StyleHelpers.PopulateBodyInfo(msg.BodyInfoList, msg.BodyInfoListFromTarget, fileTarget, client);
    }

    public static void PopulateBodyInfoFromTarget(
      GrpcConversionResult msg,
      FileTargetSpec fileTarget,
      Client client)
    {
      StyleHelpers.PopulateBodyInfo(msg.BodyInfoList, msg.BodyInfoListFromTarget, fileTarget, client);
    }

    /// <summary>
    /// Source bodies are read only when the target file exists. Any exception while reading them is
    /// swallowed, so bodies added before the failure stay in the list.
    /// </summary>
    private static void PopulateBodyInfo(
      RepeatedField<GrpcBodyInfoMsg> bodyInfoList,
      RepeatedField<GrpcBodyInfoMsg> bodyInfoListFromTarget,
      FileTargetSpec fileTarget,
      Client client)
    {
      if (!string.IsNullOrEmpty(fileTarget.Path) && File.Exists(fileTarget.Path))
      {
        try
        {
          foreach (BodyInfo bodyInfo in client.SourceBodyInfo(new FileSourceSpec()
          {
            Path = fileTarget.Path
          }))
          {
            GrpcBodyInfoMsg bodyInfoMsg = new GrpcBodyInfoMsg();
            bodyInfoMsg.Id = bodyInfo.BodyId ?? string.Empty;
            int bodyType;
            switch (bodyInfo.Type)
            {
              // BRep maps to 0, Mesh to 1, and any other type to 2.
              case BodyType.BRep:
                bodyType = 0;
                break;
              case BodyType.Mesh:
                bodyType = 1;
                break;
              default:
                bodyType = 2;
                break;
            }
            bodyInfoMsg.BodyType = bodyType;
            bodyInfoListFromTarget.Add(bodyInfoMsg);
          }
        }
        catch
        {
        }
      }
      // With no styles, it returns before SubEntStyles are looked at, so sub-entity entries are
      // only added alongside at least one style.
      if (fileTarget.Styles == null || fileTarget.Styles.Count <= 0)
        return;
      // A single synthetic body with an empty ID holds all the styles. Its BodyType is 1 for a
      // TTMESH target and 0 otherwise, and a missing diffuse color gives alpha 255.
      GrpcBodyInfoMsg grpcBodyInfoMsg = new GrpcBodyInfoMsg() { Id = string.Empty, BodyType = fileTarget.TargetFormat == DataFormat.TTMESH ? 1 : 0 };
      foreach (MeshStyleInfo style in fileTarget.Styles)
        grpcBodyInfoMsg.Styles.Add(new GrpcStyleInfoMsg()
        {
          RenderStyleId = style.RenderStyleId ?? string.Empty,
          UsedFor = (int) style.UsedFor,
          Transparency = style.Transparency.GetValueOrDefault(),
          DiffuseColorRed = style.DiffuseColor?.Red ?? 0,
          DiffuseColorGreen = style.DiffuseColor?.Green ?? 0,
          DiffuseColorBlue = style.DiffuseColor?.Blue ?? 0,
          DiffuseColorAlpha = style.DiffuseColor?.Alpha ?? byte.MaxValue
        });
      // Each sub-entity key adds a style with that EntityId and UsedFor 1 but no render style ID.
      if (fileTarget.SubEntStyles?.SubEntityStylesMap != null)
      {
        foreach (KeyValuePair<string, StyleIdSet> keyValuePair in fileTarget.SubEntStyles.SubEntityStylesMap)
          grpcBodyInfoMsg.Styles.Add(new GrpcStyleInfoMsg()
          {
            EntityId = keyValuePair.Key ?? string.Empty,
            UsedFor = 1
          });
      }
      bodyInfoList.Add(grpcBodyInfoMsg);
    }

    /// <summary>
    /// One body per style, keyed by the render style ID. Here a missing diffuse color gives alpha
    /// 0.
    /// </summary>
    private static GrpcBodyInfoMsg CreateBodyInfoMsgFromStyle(MeshStyleInfo style) => new GrpcBodyInfoMsg()
    {
      Id = style.RenderStyleId ?? string.Empty,
      BodyType = 1,
      Styles = {
        new GrpcStyleInfoMsg() {
          RenderStyleId = style.RenderStyleId ?? string.Empty,
          UsedFor = (int) style.UsedFor,
          Transparency = style.Transparency.GetValueOrDefault(),
          DiffuseColorRed = style.DiffuseColor?.Red ?? 0,
          DiffuseColorGreen = style.DiffuseColor?.Green ?? 0,
          DiffuseColorBlue = style.DiffuseColor?.Blue ?? 0,
          DiffuseColorAlpha = style.DiffuseColor?.Alpha ?? 0
        }
      }
    };

    /// <summary>
    /// A false return from GetStylesAndIndexMapping only logs a warning, and whatever outputs it
    /// filled are still used.
    /// </summary>
    private static void AppendMeshStylesDirect(GrpcAssetResultMsg msg, Mesh mesh)
    {
      List<MeshStyleInfo> styleInfoOut = new List<MeshStyleInfo>();
      IdSetSet idSetSetOut = new IdSetSet();
      MapField<ulong, ulong> faceStyleMap = new MapField<ulong, ulong>();
      if (!MeshUtils.GetStylesAndIndexMapping(mesh, styleInfoOut, idSetSetOut, faceStyleMap))
        Console.Error.WriteLine("[WARN] MeshUtils.GetStylesAndIndexMapping returned false for asset " + msg.Id);
      foreach (MeshStyleInfo style in styleInfoOut)
        msg.BodyInfoList.Add(StyleHelpers.CreateBodyInfoMsgFromStyle(style));
      msg.PolygonStyleIndex.Add(faceStyleMap);
      // Encodes the id sets by hand as field-1 entries: each set becomes a length-delimited field
      // 1 holding one field-1 string per ID, and BuildPolygonMeshProto parses this with
      // IdSetSet.Parser. For example, sets {"a"} and {"b","c"} give two outer entries, the second
      // containing two strings. With no sets, PolygonStylesBytes is left unchanged.
      if (idSetSetOut.Idsets.Count > 0)
      {
        using (MemoryStream ms = new MemoryStream())
        {
          using (CodedOutputStream stream = new CodedOutputStream(ms))
          {
            for (int index = 0; index < idSetSetOut.Idsets.Count; ++index)
            {
              IdSet idsets = idSetSetOut.Idsets[index];
              using (MemoryStream output = new MemoryStream())
              {
                using (CodedOutputStream codedOutputStream = new CodedOutputStream(output))
                {
                  foreach (string id in idsets.Id)
                  {
                    codedOutputStream.WriteTag(1, WireFormat.WireType.LengthDelimited);
                    codedOutputStream.WriteString(id);
                  }
                  // The inner stream must be flushed before output.ToArray, or the buffered bytes
                  // would be missing.
                  codedOutputStream.Flush();
                  byte[] data = output.ToArray();
                  stream.WriteTag(1, WireFormat.WireType.LengthDelimited);
                  stream.WriteBytes(ByteString.CopyFrom(data));
                }
                continue;
              }
            }
            stream.Flush();
            msg.PolygonStylesBytes = ByteString.CopyFrom(ms.ToArray());
            return;
          }
        }
      }
    }

    /// <summary>
    /// Each face ID in the map becomes a style entry whose render style is looked up by index. For
    /// example, with two styles and the map {7→0, 9→5}, entity "7" gets the first style's
    /// RenderStyleId and entity "9" gets an empty one because 5 is not below 2.
    /// </summary>
    private static void AppendMeshStyles(
      RepeatedField<GrpcBodyInfoMsg> bodyInfoList,
      Mesh mesh,
      string assetIdForWarning)
    {
      List<MeshStyleInfo> styleInfoOut = new List<MeshStyleInfo>();
      IdSetSet idsets = new IdSetSet();
      MapField<ulong, ulong> polygonStyleIndex = new MapField<ulong, ulong>();
      if (!MeshUtils.GetStylesAndIndexMapping(mesh, styleInfoOut, idsets, polygonStyleIndex))
        Console.Error.WriteLine("[WARN] MeshUtils.GetStylesAndIndexMapping returned false for asset " + assetIdForWarning);
      foreach (MeshStyleInfo style in styleInfoOut)
        bodyInfoList.Add(StyleHelpers.CreateBodyInfoMsgFromStyle(style));
      // With no faces mapped, no extra body is added.
      if (polygonStyleIndex.Count <= 0)
        return;
      GrpcBodyInfoMsg grpcBodyInfoMsg = new GrpcBodyInfoMsg()
      {
        Id = string.Empty,
        BodyType = 1
      };
      foreach (KeyValuePair<ulong, ulong> keyValuePair in polygonStyleIndex)
      {
        string renderStyleId;
        if ((int) keyValuePair.Value >= styleInfoOut.Count)
        {
          renderStyleId = string.Empty;
        }
        else
        {
          renderStyleId = styleInfoOut[(int) keyValuePair.Value].RenderStyleId ?? string.Empty;
        }
        grpcBodyInfoMsg.Styles.Add(new GrpcStyleInfoMsg()
        {
          EntityId = keyValuePair.Key.ToString(),
          RenderStyleId = renderStyleId,
          UsedFor = 1
        });
      }
      bodyInfoList.Add(grpcBodyInfoMsg);
    }
  }
}
