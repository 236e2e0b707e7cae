/*
 * Defines StyleInfoMsg, a protobuf message carrying two strings, five 32-bit integers and one
 * float, with hand-written binary encoding and decoding for each field. Serialization runs from
 * WriteTo through the library into InternalWriteTo, with CalculateSize giving the matching byte
 * count, and parsing runs from Parser or MergeFrom(CodedInputStream) into InternalMergeFrom.
 * Fields holding their default (zero, or an empty string) are never written and never copied by
 * MergeFrom(StyleInfoMsg), so a default value cannot be told apart from an absent one. Tags that
 * match no case are kept in _unknownFields and written back out, so unrecognised data survives a
 * read and write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
#pragma warning disable CS8981
namespace Autodesk.GeometryUtilitiesService.Grpc {
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class StyleInfoMsg : pb::IMessage<StyleInfoMsg>
    , pb::IBufferMessage
{
    /// <summary>
    /// Stays null until a parse or merge meets a tag with no matching case; every use below checks
    /// for null first, and null means there is nothing extra to hash, size or write.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<StyleInfoMsg> Parser { get { return _parser; } }
    /// <summary>
    /// The factory gives each parse a fresh empty instance, which the parser then fills through the
    /// MergeFrom path.
    /// </summary>
    private static readonly pb::MessageParser<StyleInfoMsg> _parser = new pb::MessageParser<StyleInfoMsg>(() => new StyleInfoMsg());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7 is this message's position in the message list of CommonReflection's file
      // descriptor, so it must stay in step with the order of the message declarations there.
      get { return global::Autodesk.GeometryUtilitiesService.Grpc.CommonReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public StyleInfoMsg() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public StyleInfoMsg(StyleInfoMsg other) : this() {
      // Every field is either a value type or an immutable string, so copying the references is
      // enough for an independent copy.
      renderStyleId_ = other.renderStyleId_;
      usedFor_ = other.usedFor_;
      transparency_ = other.transparency_;
      diffuseColorRed_ = other.diffuseColorRed_;
      diffuseColorGreen_ = other.diffuseColorGreen_;
      diffuseColorBlue_ = other.diffuseColorBlue_;
      diffuseColorAlpha_ = other.diffuseColorAlpha_;
      entityId_ = other.entityId_;
      // The unknown fields are cloned and not shared, so a later merge into either object leaves
      // the other unchanged.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public StyleInfoMsg Clone() {
      return new StyleInfoMsg(this);
    }

    /// <summary>Field number for the "render_style_id" field.</summary>
    public const int RenderStyleIdFieldNumber = 1;
    private string renderStyleId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RenderStyleId {
      get { return renderStyleId_; }
      set {
        // A null value throws ArgumentNullException here, so renderStyleId_ is never null and the
        // Length checks further down are always safe.
        renderStyleId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "used_for" field.</summary>
    public const int UsedForFieldNumber = 2;
    private int usedFor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int UsedFor {
      get { return usedFor_; }
      set {
        usedFor_ = value;
      }
    }

    /// <summary>Field number for the "transparency" field.</summary>
    public const int TransparencyFieldNumber = 3;
    private float transparency_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float Transparency {
      get { return transparency_; }
      set {
        transparency_ = value;
      }
    }

    /// <summary>Field number for the "diffuse_color_red" field.</summary>
    public const int DiffuseColorRedFieldNumber = 4;
    private int diffuseColorRed_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DiffuseColorRed {
      get { return diffuseColorRed_; }
      set {
        diffuseColorRed_ = value;
      }
    }

    /// <summary>Field number for the "diffuse_color_green" field.</summary>
    public const int DiffuseColorGreenFieldNumber = 5;
    private int diffuseColorGreen_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DiffuseColorGreen {
      get { return diffuseColorGreen_; }
      set {
        diffuseColorGreen_ = value;
      }
    }

    /// <summary>Field number for the "diffuse_color_blue" field.</summary>
    public const int DiffuseColorBlueFieldNumber = 6;
    private int diffuseColorBlue_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DiffuseColorBlue {
      get { return diffuseColorBlue_; }
      set {
        diffuseColorBlue_ = value;
      }
    }

    /// <summary>Field number for the "diffuse_color_alpha" field.</summary>
    public const int DiffuseColorAlphaFieldNumber = 7;
    private int diffuseColorAlpha_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DiffuseColorAlpha {
      get { return diffuseColorAlpha_; }
      set {
        diffuseColorAlpha_ = value;
      }
    }

    /// <summary>Field number for the "entity_id" field.</summary>
    public const int EntityIdFieldNumber = 8;
    private string entityId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string EntityId {
      get { return entityId_; }
      set {
        // Null is rejected in the same way as RenderStyleId, which keeps entityId_ non-null and at
        // least "".
        entityId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as StyleInfoMsg);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(StyleInfoMsg other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (RenderStyleId != other.RenderStyleId) return false;
      if (UsedFor != other.UsedFor) return false;
      // The comparison works on the bits, so two NaNs with the same bit pattern count as equal,
      // while 0.0f and -0.0f count as different even though == would treat them as the same.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Transparency, other.Transparency)) return false;
      if (DiffuseColorRed != other.DiffuseColorRed) return false;
      if (DiffuseColorGreen != other.DiffuseColorGreen) return false;
      if (DiffuseColorBlue != other.DiffuseColorBlue) return false;
      if (DiffuseColorAlpha != other.DiffuseColorAlpha) return false;
      if (EntityId != other.EntityId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // A field at its default adds nothing to the hash, so a message whose fields are all default
      // hashes to 1, in line with Equals treating such messages as equal.
      if (RenderStyleId.Length != 0) hash ^= RenderStyleId.GetHashCode();
      if (UsedFor != 0) hash ^= UsedFor.GetHashCode();
      if (Transparency != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Transparency);
      if (DiffuseColorRed != 0) hash ^= DiffuseColorRed.GetHashCode();
      if (DiffuseColorGreen != 0) hash ^= DiffuseColorGreen.GetHashCode();
      if (DiffuseColorBlue != 0) hash ^= DiffuseColorBlue.GetHashCode();
      if (DiffuseColorAlpha != 0) hash ^= DiffuseColorAlpha.GetHashCode();
      if (EntityId.Length != 0) hash ^= EntityId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is (field number << 3) | wire type, written as a single byte because every field
      // number here is below 16; for example 10 = (1 << 3) | 2 marks a length-prefixed string, and
      // 66 = (8 << 3) | 2.
      if (RenderStyleId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(RenderStyleId);
      }
      if (UsedFor != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(UsedFor);
      }
      // Tag 29 = (3 << 3) | 5 is the fixed 32-bit wire type. Because -0.0f == 0F is true, a
      // negative zero is skipped just like a positive one.
      if (Transparency != 0F) {
        output.WriteRawTag(29);
        output.WriteFloat(Transparency);
      }
      if (DiffuseColorRed != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(DiffuseColorRed);
      }
      if (DiffuseColorGreen != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(DiffuseColorGreen);
      }
      if (DiffuseColorBlue != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(DiffuseColorBlue);
      }
      if (DiffuseColorAlpha != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(DiffuseColorAlpha);
      }
      if (EntityId.Length != 0) {
        output.WriteRawTag(66);
        output.WriteString(EntityId);
      }
      // Unknown fields are written after all known ones, in the same raw form in which they were
      // read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // This total must match, byte for byte, what InternalWriteTo emits. For example
      // RenderStyleId "abc" adds 1 tag byte + 1 length byte + 3 bytes = 5, and UsedFor = 300 adds
      // 1 + 2 varint bytes = 3.
      int size = 0;
      if (RenderStyleId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RenderStyleId);
      }
      if (UsedFor != 0) {
        // A negative int32 is sign-extended into a 10-byte varint, so UsedFor = -1 adds 11 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(UsedFor);
      }
      if (Transparency != 0F) {
        // One tag byte plus a fixed four bytes, whatever the float's value.
        size += 1 + 4;
      }
      if (DiffuseColorRed != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DiffuseColorRed);
      }
      if (DiffuseColorGreen != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DiffuseColorGreen);
      }
      if (DiffuseColorBlue != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DiffuseColorBlue);
      }
      if (DiffuseColorAlpha != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DiffuseColorAlpha);
      }
      if (EntityId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(EntityId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(StyleInfoMsg other) {
      // Merging from null does nothing and raises no error.
      if (other == null) {
        return;
      }
      // Only fields that are non-default in other overwrite this instance, so merging can set
      // values but can never reset one back to zero or "".
      if (other.RenderStyleId.Length != 0) {
        RenderStyleId = other.RenderStyleId;
      }
      if (other.UsedFor != 0) {
        UsedFor = other.UsedFor;
      }
      if (other.Transparency != 0F) {
        Transparency = other.Transparency;
      }
      if (other.DiffuseColorRed != 0) {
        DiffuseColorRed = other.DiffuseColorRed;
      }
      if (other.DiffuseColorGreen != 0) {
        DiffuseColorGreen = other.DiffuseColorGreen;
      }
      if (other.DiffuseColorBlue != 0) {
        DiffuseColorBlue = other.DiffuseColorBlue;
      }
      if (other.DiffuseColorAlpha != 0) {
        DiffuseColorAlpha = other.DiffuseColorAlpha;
      }
      if (other.EntityId.Length != 0) {
        EntityId = other.EntityId;
      }
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // WriteTo and this method both pass the whole message to the library, which then calls the
      // matching IBufferMessage member below.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, and that ends
      // the loop. When a field appears more than once, the last value read wins.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          // This branch keeps any tag not listed below, including a known field number sent with a
          // different wire type, such as 34 (field 4 as length-delimited), in _unknownFields
          // rather than dropping it.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Going through the property setter means a string read here also passes the non-null
            // check.
            RenderStyleId = input.ReadString();
            break;
          }
          case 16: {
            UsedFor = input.ReadInt32();
            break;
          }
          case 29: {
            Transparency = input.ReadFloat();
            break;
          }
          case 32: {
            DiffuseColorRed = input.ReadInt32();
            break;
          }
          case 40: {
            DiffuseColorGreen = input.ReadInt32();
            break;
          }
          case 48: {
            DiffuseColorBlue = input.ReadInt32();
            break;
          }
          case 56: {
            DiffuseColorAlpha = input.ReadInt32();
            break;
          }
          case 66: {
            EntityId = input.ReadString();
            break;
          }
        }
      }
    }
}
}

#endregion
