#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Autodesk.GeometryUtilitiesService.Grpc {

  /// <summary>Holder for reflection information generated from common.proto</summary>
  public static class CommonReflection {

    #region Descriptor
    /// <summary>File descriptor for common.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field that the static constructor filled. If that constructor threw, every
      // access to this property throws TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor in the shown code, so after type initialization it
    /// holds one shared descriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this once per application domain, even under concurrent first access, so the
    /// descriptor is built exactly once.
    /// </summary>
    static CommonReflection() {
      // The Base64 text is split into fragments only to keep source lines short. string.Concat
      // rejoins them in order before decoding. The padding appears only at the very end, so a
      // dropped or reordered fragment produces FormatException or corrupt descriptor bytes.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cgxjb21tb24ucHJvdG8SGGdlb21ldHJ5dXRpbGl0aWVzc2VydmljZSKwAwoR",
            "Q29udmVyc2lvbkNvbnRleHQSGAoQb3V0cHV0X2RpcmVjdG9yeRgBIAEoCRIV",
            "Cg1sb2dfZmlsZV9wYXRoGAIgASgJEhcKD3J1bl9pbl9wYXJhbGxlbBgDIAEo",
            "CBImCh50cmFuc2xhdG9yX2ZpbGVfdGltZW91dF9wZXJpb2QYBCABKAUSHQoV",
            "c3RlcF9mbGF0dGVuX2Fzc2VtYmx5GAUgASgIEj0KDXN0ZXBfcHJvdG9jb2wY",
            "BiABKA4yJi5nZW9tZXRyeXV0aWxpdGllc3NlcnZpY2UuU1RFUFByb3RvY29s",
            "EicKH2V4Y2hhbmdlX3dhbnRfYXNzZXRfaWRfYXNfbGFiZWwYByABKAgSIAoY",
            "ZXhjaGFuZ2Vfd2FudF9wYXJhbWV0ZXJzGAggASgIElAKF2lmY19nZW9tZXRy",
            "eV9jb252ZXJzaW9uGAkgASgOMi8uZ2VvbWV0cnl1dGlsaXRpZXNzZXJ2aWNl",
            "LklGQ0dlb21ldHJ5Q29udmVyc2lvbhIRCglwcm94eV91cmwYCiABKAkSGwoT",
            "d2FudF9pbl9tZW1vcnlfbWVzaBgLIAEoCCJQCgxFeGNoYW5nZUluZm8SFQoN",
            "Y29sbGVjdGlvbl9pZBgBIAEoCRITCgtleGNoYW5nZV9pZBgCIAEoCRIUCgxh",
            "Y2Nlc3NfdG9rZW4YAyABKAkifAoNQXNzZXRHZW9tZXRyeRI9Cg1nZW9tZXRy",
            "eV90eXBlGAEgASgOMiYuZ2VvbWV0cnl1dGlsaXRpZXNzZXJ2aWNlLkdlb21l",
            "dHJ5VHlwZRIaChJnZW9tZXRyeV9maWxlX3BhdGgYAiABKAkSEAoIYXNzZXRf",
            "aWQYAyABKAkipQMKC01lc2hEYXRhTXNnEhAKCHZlcnRpY2VzGAEgAygBEhoK",
            "EmZhY2VfY29ybmVyX2NvdW50cxgCIAMoBRIUCgxmYWNlX2Nvcm5lcnMYAyAD",
            "KAUSDwoHbm9ybWFscxgEIAMoARIPCgdjb2xvcl9yGAUgASgBEg8KB2NvbG9y",
            "X2cYBiABKAESDwoHY29sb3JfYhgHIAEoARIPCgdjb2xvcl9hGAggASgBEhEK",
            "CWhhc19jb2xvchgJIAEoCBIeChZ3YW50X291dHB1dF9jb2xvcl9pbmZvGAog",
            "ASgIEhMKC2ZhY2VfY29sb3JzGAsgAygFEhcKD3BhY2tlZF92ZXJ0aWNlcxgM",
            "IAEoDBIhChlwYWNrZWRfZmFjZV9jb3JuZXJfY291bnRzGA0gASgMEhsKE3Bh",
            "Y2tlZF9mYWNlX2Nvcm5lcnMYDiABKAwSFgoOcGFja2VkX25vcm1hbHMYDyAB",
            "KAwSGgoScGFja2VkX2ZhY2VfY29sb3JzGBAgASgMEhQKDHZlcnRleF9jb3Vu",
            "dBgRIAEoBRISCgpmYWNlX2NvdW50GBIgASgFIpkCCgxBc3NldEluZm9Nc2cS",
            "CgoCaWQYASABKAkSDAoEbmFtZRgCIAEoCRI7CgpnZW9tZXRyaWVzGAMgAygL",
            "MicuZ2VvbWV0cnl1dGlsaXRpZXNzZXJ2aWNlLkFzc2V0R2VvbWV0cnkSEQoJ",
            "ZmlsZV9wYXRoGAQgASgJEjgKCW1lc2hfZGF0YRgFIAEoCzIlLmdlb21ldHJ5",
            "dXRpbGl0aWVzc2VydmljZS5NZXNoRGF0YU1zZxIbChNkaXNwbGF5X2FuZ2xl",
            "X3VuaXRzGAYgASgJEhwKFGRpc3BsYXlfbGVuZ3RoX3VuaXRzGAcgASgJEhQK",
            "DGxlbmd0aF91bml0cxgIIAEoCRIUCgx0dG1lc2hfYnl0ZXMYCSABKAwiwwQK",
            "DkFzc2V0UmVzdWx0TXNnEgoKAmlkGAEgASgJEhMKC291dHB1dF9wYXRoGAIg",
            "ASgJEg8KB3N1Y2Nlc3MYAyABKAgSFQoNZXJyb3JfbWVzc2FnZRgEIAEoCRIP",
            "Cgdpc19tZXNoGAUgASgIEhYKDm1lc2hfZmlsZV9wYXRoGAYgASgJEh4KFnNl",
            "cmlhbGl6ZWRfc3R5bGVzX2pzb24YByABKAkSPQoOYm9keV9pbmZvX2xpc3QY",
            "CCADKAsyJS5nZW9tZXRyeXV0aWxpdGllc3NlcnZpY2UuQm9keUluZm9Nc2cS",
            "SQoaYm9keV9pbmZvX2xpc3RfZnJvbV90YXJnZXQYCSADKAsyJS5nZW9tZXRy",
            "eXV0aWxpdGllc3NlcnZpY2UuQm9keUluZm9Nc2cSHgoWd3JhcHBlZF9nZW9t",
            "ZXRyeV9ieXRlcxgKIAEoDBJcChNwb2x5Z29uX3N0eWxlX2luZGV4GAsgAygL",
            "Mj8uZ2VvbWV0cnl1dGlsaXRpZXNzZXJ2aWNlLkFzc2V0UmVzdWx0TXNnLlBv",
            "bHlnb25TdHlsZUluZGV4RW50cnkSHAoUcG9seWdvbl9zdHlsZXNfYnl0ZXMY",
            "DCABKAwSPwoQcmVzdWx0X21lc2hfZGF0YRgNIAEoCzIlLmdlb21ldHJ5dXRp",
            "bGl0aWVzc2VydmljZS5NZXNoRGF0YU1zZxo4ChZQb2x5Z29uU3R5bGVJbmRl",
            "eEVudHJ5EgsKA2tleRgBIAEoBBINCgV2YWx1ZRgCIAEoBDoCOAEicgoLQm9k",
            "eUluZm9Nc2cSCgoCaWQYASABKAkSDAoEbmFtZRgCIAEoCRIRCglib2R5X3R5",
            "cGUYAyABKAUSNgoGc3R5bGVzGAQgAygLMiYuZ2VvbWV0cnl1dGlsaXRpZXNz",
            "ZXJ2aWNlLlN0eWxlSW5mb01zZyLTAQoMU3R5bGVJbmZvTXNnEhcKD3JlbmRl",
            "cl9zdHlsZV9pZBgBIAEoCRIQCgh1c2VkX2ZvchgCIAEoBRIUCgx0cmFuc3Bh",
            "cmVuY3kYAyABKAISGQoRZGlmZnVzZV9jb2xvcl9yZWQYBCABKAUSGwoTZGlm",
            "ZnVzZV9jb2xvcl9ncmVlbhgFIAEoBRIaChJkaWZmdXNlX2NvbG9yX2JsdWUY",
            "BiABKAUSGwoTZGlmZnVzZV9jb2xvcl9hbHBoYRgHIAEoBRIRCgllbnRpdHlf",
            "aWQYCCABKAkqpwEKCkRhdGFGb3JtYXQSFwoTREFUQV9GT1JNQVRfVU5LTk9X",
            "ThAAEhQKEERBVEFfRk9STUFUX1NURVAQARITCg9EQVRBX0ZPUk1BVF9JRkMQ",
            "AhITCg9EQVRBX0ZPUk1BVF9PQkoQAxITCg9EQVRBX0ZPUk1BVF9TVkYQBBIT",
            "Cg9EQVRBX0ZPUk1BVF9TTUIQBRIWChJEQVRBX0ZPUk1BVF9UVE1FU0gQBiqR",
            "AQoQQ29udmVyc2lvblN0YXR1cxIdChlDT05WRVJTSU9OX1NUQVRVU19VTktO",
            "T1dOEAASHwobQ09OVkVSU0lPTl9TVEFUVVNfU1VDQ0VFREVEEAESHAoYQ09O",
            "VkVSU0lPTl9TVEFUVVNfRkFJTEVEEAISHwobQ09OVkVSU0lPTl9TVEFUVVNf",
            "Q0FOQ0VMTEVEEAMqcQoMR2VvbWV0cnlUeXBlEhkKFUdFT01FVFJZX1RZUEVf",
            "VU5LTk9XThAAEhYKEkdFT01FVFJZX1RZUEVfTUVTSBABEhYKEkdFT01FVFJZ",
            "X1RZUEVfQlJFUBACEhYKEkdFT01FVFJZX1RZUEVfV0lSRRADKlkKDFNURVBQ",
            "cm90b2NvbBIXChNTVEVQX1BST1RPQ09MX0FQMjE0EAASFwoTU1RFUF9QUk9U",
            "T0NPTF9BUDIwMxABEhcKE1NURVBfUFJPVE9DT0xfQVAyNDIQAipqChVJRkNH",
            "ZW9tZXRyeUNvbnZlcnNpb24SIAocSUZDX0dFT01FVFJZX0NPTlZFUlNJT05f",
            "Tk9ORRAAEi8KK0lGQ19HRU9NRVRSWV9DT05WRVJTSU9OX0FMTF9UT19GQUNF",
            "VEVEX0JSRVAQAUIpqgImQXV0b2Rlc2suR2VvbWV0cnlVdGlsaXRpZXNTZXJ2",
            "aWNlLkdycGNiBnByb3RvMw=="));
      // The empty dependency array tells the library that common.proto imports no other file. This
      // holds up because every message-typed field named here refers to a type in this same list:
      // Geometries uses AssetGeometry, MeshData and ResultMeshData use MeshDataMsg, BodyInfoList
      // uses BodyInfoMsg, and Styles uses StyleInfoMsg. The first array gives the enums and the
      // last gives the message classes. Each list must follow the order in which the serialized
      // descriptor declares those types, and each property-name array must follow its message's
      // field order. For example, ConversionContext lists eleven names, ExchangeInfo three and
      // MeshDataMsg eighteen. The four nulls after each name array stand for no oneofs, no nested
      // enums, no extensions and no nested message classes. AssetResultMsg differs: its
      // nested-type array holds a single null. That null is the entry type of the
      // PolygonStyleIndex map field, which Protobuf describes as a nested message but for which no
      // CLR class is generated.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Autodesk.GeometryUtilitiesService.Grpc.DataFormat), typeof(global::Autodesk.GeometryUtilitiesService.Grpc.ConversionStatus), typeof(global::Autodesk.GeometryUtilitiesService.Grpc.GeometryType), typeof(global::Autodesk.GeometryUtilitiesService.Grpc.STEPProtocol), typeof(global::Autodesk.GeometryUtilitiesService.Grpc.IFCGeometryConversion), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.ConversionContext), global::Autodesk.GeometryUtilitiesService.Grpc.ConversionContext.Parser, new[]{ "OutputDirectory", "LogFilePath", "RunInParallel", "TranslatorFileTimeoutPeriod", "StepFlattenAssembly", "StepProtocol", "ExchangeWantAssetIdAsLabel", "ExchangeWantParameters", "IfcGeometryConversion", "ProxyUrl", "WantInMemoryMesh" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.ExchangeInfo), global::Autodesk.GeometryUtilitiesService.Grpc.ExchangeInfo.Parser, new[]{ "CollectionId", "ExchangeId", "AccessToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.AssetGeometry), global::Autodesk.GeometryUtilitiesService.Grpc.AssetGeometry.Parser, new[]{ "GeometryType", "GeometryFilePath", "AssetId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.MeshDataMsg), global::Autodesk.GeometryUtilitiesService.Grpc.MeshDataMsg.Parser, new[]{ "Vertices", "FaceCornerCounts", "FaceCorners", "Normals", "ColorR", "ColorG", "ColorB", "ColorA", "HasColor", "WantOutputColorInfo", "FaceColors", "PackedVertices", "PackedFaceCornerCounts", "PackedFaceCorners", "PackedNormals", "PackedFaceColors", "VertexCount", "FaceCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.AssetInfoMsg), global::Autodesk.GeometryUtilitiesService.Grpc.AssetInfoMsg.Parser, new[]{ "Id", "Name", "Geometries", "FilePath", "MeshData", "DisplayAngleUnits", "DisplayLengthUnits", "LengthUnits", "TtmeshBytes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.AssetResultMsg), global::Autodesk.GeometryUtilitiesService.Grpc.AssetResultMsg.Parser, new[]{ "Id", "OutputPath", "Success", "ErrorMessage", "IsMesh", "MeshFilePath", "SerializedStylesJson", "BodyInfoList", "BodyInfoListFromTarget", "WrappedGeometryBytes", "PolygonStyleIndex", "PolygonStylesBytes", "ResultMeshData" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.BodyInfoMsg), global::Autodesk.GeometryUtilitiesService.Grpc.BodyInfoMsg.Parser, new[]{ "Id", "Name", "BodyType", "Styles" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Autodesk.GeometryUtilitiesService.Grpc.StyleInfoMsg), global::Autodesk.GeometryUtilitiesService.Grpc.StyleInfoMsg.Parser, new[]{ "RenderStyleId", "UsedFor", "Transparency", "DiffuseColorRed", "DiffuseColorGreen", "DiffuseColorBlue", "DiffuseColorAlpha", "EntityId" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
