/*
 * Defines two protocol buffer request messages that share the same eight fields (schema id, name,
 * optional Spec, range, Taxon group, description, sample text, read-only flag) and differ only in
 * the range type, StringRange or IntRange. Serialization runs through IBufferMessage: WriteTo
 * hands the message to the output stream, which calls back into InternalWriteTo, and
 * MergeFrom(CodedInputStream) calls back into InternalMergeFrom. CalculateSize must match
 * InternalWriteTo byte for byte. Fields at their default value are not written, hashed or merged.
 * Tags matching no field are kept so they survive a parse and re-serialize round trip.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using pb = global::Google.Protobuf;
namespace Autodesk.ParameterService.Grpc {

  /// <summary> Register a string parameter </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class RegisterStringParameterRequest : IMessage<RegisterStringParameterRequest>, IMessage, IEquatable<RegisterStringParameterRequest>, IDeepCloneable<RegisterStringParameterRequest>, IBufferMessage {
    /// <summary>
    /// The factory creates a fresh, empty request for the parser to fill, so a parse starts from
    /// defaults rather than from an earlier result.
    /// </summary>
    private static readonly pb::MessageParser<RegisterStringParameterRequest> _parser = new pb::MessageParser<RegisterStringParameterRequest>(() => new RegisterStringParameterRequest());
    /// <summary>
    /// Holds tags read during parsing that match none of the eight fields. It stays null until such
    /// a tag appears, is written after the known fields, and takes part in size, equality and hash.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<RegisterStringParameterRequest> Parser { get { return _parser; } }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor {
      // Looks up the descriptor by position 13 in the reflection descriptor's message type list.
      // The index must match where this message sits in that list, or reflection over it, such as
      // the JSON used by ToString, would describe a different type.
      get { return ParameterServiceReflection.Descriptor.MessageTypes[13]; }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor {
      // Explicit interface form, so code holding a plain IMessage reaches the same static
      // descriptor.
      get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RegisterStringParameterRequest() {
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RegisterStringParameterRequest(RegisterStringParameterRequest other) : this() {
      // Strings and the bool are assigned directly, which is enough because .NET strings are
      // immutable. The three submessages below are cloned so that editing the copy's Spec, Range
      // or Group cannot reach the source, and a null submessage stays null.
      schemaId_ = other.schemaId_;
      name_ = other.name_;
      spec_ = other.spec_ != null ? other.spec_.Clone() : null;
      range_ = other.range_ != null ? other.range_.Clone() : null;
      group_ = other.group_ != null ? other.group_.Clone() : null;
      description_ = other.description_;
      sampleText_ = other.sampleText_;
      readOnly_ = other.readOnly_;
      // Unknown fields are cloned as well, so the copy re-serializes to the same bytes as the
      // source.
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RegisterStringParameterRequest Clone() {
      // Goes through the copy constructor, so the result shares no mutable submessage with this
      // request.
      return new RegisterStringParameterRequest(this);
    }

    /// <summary>Field number for the "schema_id" field.</summary>
    public const int SchemaIdFieldNumber = 1;
    /// <summary>
    /// Defaults to the empty string, which proto3 treats as unset. Such a value is skipped by
    /// InternalWriteTo, CalculateSize, GetHashCode and MergeFrom.
    /// </summary>
    private string schemaId_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SchemaId {
      get { return schemaId_; }
      set {
        // Null is rejected with an ArgumentNullException. This keeps every string field non-null,
        // so the .Length checks in the other methods cannot throw.
        schemaId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 2;
    private string name_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "spec" field.</summary>
    public const int SpecFieldNumber = 3;
    /// <summary>
    /// Null means absent. Unlike the string setters, this setter accepts null, which clears the
    /// field so it is no longer written.
    /// </summary>
    private Spec spec_;
    /// <summary>
    /// Optional
    /// </summary>
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Spec Spec {
      get { return spec_; }
      set {
        spec_ = value;
      }
    }

    /// <summary>Field number for the "range" field.</summary>
    public const int RangeFieldNumber = 4;
    /// <summary>
    /// Null when absent. When field 4 is parsed or merged, this instance is filled in place rather
    /// than replaced.
    /// </summary>
    private StringRange range_;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public StringRange Range {
      get { return range_; }
      set {
        range_ = value;
      }
    }

    /// <summary>Field number for the "group" field.</summary>
    public const int GroupFieldNumber = 5;
    /// <summary>
    /// Follows the same null-means-absent rule as Spec and Range.
    /// </summary>
    private Taxon group_;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Taxon Group {
      get { return group_; }
      set {
        group_ = value;
      }
    }

    /// <summary>Field number for the "description" field.</summary>
    public const int DescriptionFieldNumber = 6;
    private string description_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Description {
      get { return description_; }
      set {
        description_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "sample_text" field.</summary>
    public const int SampleTextFieldNumber = 7;
    private string sampleText_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SampleText {
      get { return sampleText_; }
      set {
        sampleText_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "read_only" field.</summary>
    public const int ReadOnlyFieldNumber = 8;
    /// <summary>
    /// False is the proto3 default, so a false flag never goes on the wire, and a receiver cannot
    /// tell false from unset.
    /// </summary>
    private bool readOnly_;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ReadOnly {
      get { return readOnly_; }
      set {
        readOnly_ = value;
      }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast turns any object that is not this type into null, which the typed Equals
      // treats as unequal.
      return Equals(other as RegisterStringParameterRequest);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(RegisterStringParameterRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // The same instance is equal without comparing fields.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares fields in declaration order and returns at the first difference. Strings compare
      // by value, submessages through object.Equals so that two nulls count as equal, and unknown
      // fields must match too.
      if (SchemaId != other.SchemaId) return false;
      if (Name != other.Name) return false;
      if (!object.Equals(Spec, other.Spec)) return false;
      if (!object.Equals(Range, other.Range)) return false;
      if (!object.Equals(Group, other.Group)) return false;
      if (Description != other.Description) return false;
      if (SampleText != other.SampleText) return false;
      if (ReadOnly != other.ReadOnly) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each field not at its default, so a request with every
      // field unset hashes to 1. Equal requests hold equal defaults, so skipping defaults keeps
      // their hashes equal.
      int hash = 1;
      if (SchemaId.Length != 0) hash ^= SchemaId.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (spec_ != null) hash ^= Spec.GetHashCode();
      if (range_ != null) hash ^= Range.GetHashCode();
      if (group_ != null) hash ^= Group.GetHashCode();
      if (Description.Length != 0) hash ^= Description.GetHashCode();
      if (SampleText.Length != 0) hash ^= SampleText.GetHashCode();
      // True hashes to 1 in .NET, so a set ReadOnly flag toggles the lowest bit of the hash.
      if (ReadOnly != false) hash ^= ReadOnly.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON, which the DebuggerDisplay attribute on the class
      // also shows.
      return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // The stream calls back into InternalWriteTo through IBufferMessage.
      output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each raw tag is the field number shifted left three bits, OR'd with the wire type. For
      // example, 10 is (1 << 3) | 2, field 1 as length-delimited. Tags 18, 26, 34, 42, 50 and 58
      // step by 8 for fields 2 to 7, so fields go out in ascending number order.
      if (SchemaId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SchemaId);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Name);
      }
      if (spec_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Spec);
      }
      if (range_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Range);
      }
      if (group_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Group);
      }
      if (Description.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Description);
      }
      if (SampleText.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(SampleText);
      }
      if (ReadOnly != false) {
        // 64 is (8 << 3) | 0, field 8 as a varint. A true flag takes one value byte.
        output.WriteRawTag(64);
        output.WriteBool(ReadOnly);
      }
      if (_unknownFields != null) {
        // Unknown fields go last, after every known field.
        _unknownFields.WriteTo(ref output);
      }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Each present field costs one tag byte, because all field numbers here are below 16, plus
      // its encoded value. For example, SchemaId "abc" adds 1 + (1 length byte + 3 bytes) = 5.
      int size = 0;
      if (SchemaId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SchemaId);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (spec_ != null) {
        // ComputeMessageSize adds the nested message's length prefix to its own size, so nesting
        // depth grows the total.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Spec);
      }
      if (range_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Range);
      }
      if (group_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Group);
      }
      if (Description.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Description);
      }
      if (SampleText.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SampleText);
      }
      if (ReadOnly != false) {
        // One tag byte plus one byte for the encoded true.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(RegisterStringParameterRequest other) {
      // Merging from null does nothing rather than throwing.
      if (other == null) {
        return;
      }
      // Only non-default scalars overwrite, so a merge can set a string or the flag but never
      // clear one back to "" or false. For example, merging Name "b" with an empty SchemaId into a
      // request whose SchemaId is "s" keeps "s" and sets Name to "b".
      if (other.SchemaId.Length != 0) {
        SchemaId = other.SchemaId;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      // Submessages merge recursively instead of being replaced. A missing Spec is first created
      // empty and then takes the other's fields, so fields set only on this side survive.
      if (other.spec_ != null) {
        if (spec_ == null) {
          Spec = new global::Autodesk.ParameterService.Grpc.Spec();
        }
        Spec.MergeFrom(other.Spec);
      }
      if (other.range_ != null) {
        if (range_ == null) {
          Range = new global::Autodesk.ParameterService.Grpc.StringRange();
        }
        Range.MergeFrom(other.Range);
      }
      if (other.group_ != null) {
        if (group_ == null) {
          Group = new global::Autodesk.ParameterService.Grpc.Taxon();
        }
        Group.MergeFrom(other.Group);
      }
      if (other.Description.Length != 0) {
        Description = other.Description;
      }
      if (other.SampleText.Length != 0) {
        SampleText = other.SampleText;
      }
      if (other.ReadOnly != false) {
        ReadOnly = other.ReadOnly;
      }
      // Unknown fields from other are added to this request's set rather than replacing it.
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The stream calls back into InternalMergeFrom. Because fields merge, parsing into a
      // non-empty request overlays it rather than resetting it.
      input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop. Each case handles one tag,
      // computed as in InternalWriteTo.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any unlisted tag, including a known field number sent with an unexpected wire type,
            // is stored rather than rejected.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated scalar simply overwrites, so the last occurrence in the input wins.
            SchemaId = input.ReadString();
            break;
          }
          case 18: {
            Name = input.ReadString();
            break;
          }
          case 26: {
            // If field 3 appears more than once, its occurrences merge into one Spec instead of
            // the last one replacing the others.
            if (spec_ == null) {
              Spec = new global::Autodesk.ParameterService.Grpc.Spec();
            }
            input.ReadMessage(Spec);
            break;
          }
          case 34: {
            if (range_ == null) {
              Range = new global::Autodesk.ParameterService.Grpc.StringRange();
            }
            input.ReadMessage(Range);
            break;
          }
          case 42: {
            if (group_ == null) {
              Group = new global::Autodesk.ParameterService.Grpc.Taxon();
            }
            input.ReadMessage(Group);
            break;
          }
          case 50: {
            Description = input.ReadString();
            break;
          }
          case 58: {
            SampleText = input.ReadString();
            break;
          }
          case 64: {
            ReadOnly = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Register an integer parameter
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class RegisterInt64ParameterRequest : IMessage<RegisterInt64ParameterRequest>, IMessage, IEquatable<RegisterInt64ParameterRequest>, IDeepCloneable<RegisterInt64ParameterRequest>, IBufferMessage {
    /// <summary>
    /// Same fresh-instance factory as the string request, producing the integer variant.
    /// </summary>
    private static readonly pb::MessageParser<RegisterInt64ParameterRequest> _parser = new pb::MessageParser<RegisterInt64ParameterRequest>(() => new RegisterInt64ParameterRequest());
    /// <summary>
    /// Unknown tags for this message, with the same null-until-needed rule and the same role in
    /// size, equality and hash.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<RegisterInt64ParameterRequest> Parser { get { return _parser; } }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor {
      // Position 14 in the reflection descriptor's message list; it must match this message's
      // place in that list.
      get { return ParameterServiceReflection.Descriptor.MessageTypes[14]; }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor {
      get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RegisterInt64ParameterRequest() {
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RegisterInt64ParameterRequest(RegisterInt64ParameterRequest other) : this() {
      schemaId_ = other.schemaId_;
      name_ = other.name_;
      // Submessages, including the IntRange, are cloned, while strings and the flag are assigned,
      // so the copy shares nothing mutable.
      spec_ = other.spec_ != null ? other.spec_.Clone() : null;
      range_ = other.range_ != null ? other.range_.Clone() : null;
      group_ = other.group_ != null ? other.group_.Clone() : null;
      description_ = other.description_;
      sampleText_ = other.sampleText_;
      readOnly_ = other.readOnly_;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RegisterInt64ParameterRequest Clone() {
      return new RegisterInt64ParameterRequest(this);
    }

    /// <summary>Field number for the "schema_id" field.</summary>
    public const int SchemaIdFieldNumber = 1;
    private string schemaId_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SchemaId {
      get { return schemaId_; }
      set {
        // Null is rejected here too, keeping the .Length checks in hashing, writing and merging
        // safe from null.
        schemaId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 2;
    private string name_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "spec" field.</summary>
    public const int SpecFieldNumber = 3;
    private Spec spec_;
    /// <summary>
    /// Optional
    /// </summary>
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Spec Spec {
      get { return spec_; }
      set {
        spec_ = value;
      }
    }

    /// <summary>Field number for the "range" field.</summary>
    public const int RangeFieldNumber = 4;
    /// <summary>
    /// This is the only field whose type differs from RegisterStringParameterRequest. It uses the
    /// same field number 4 and tag 34, so the two requests share one wire layout apart from the
    /// nested range contents.
    /// </summary>
    private IntRange range_;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public IntRange Range {
      get { return range_; }
      set {
        range_ = value;
      }
    }

    /// <summary>Field number for the "group" field.</summary>
    public const int GroupFieldNumber = 5;
    private Taxon group_;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Taxon Group {
      get { return group_; }
      set {
        group_ = value;
      }
    }

    /// <summary>Field number for the "description" field.</summary>
    public const int DescriptionFieldNumber = 6;
    private string description_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Description {
      get { return description_; }
      set {
        description_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "sample_text" field.</summary>
    public const int SampleTextFieldNumber = 7;
    private string sampleText_ = "";
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SampleText {
      get { return sampleText_; }
      set {
        sampleText_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "read_only" field.</summary>
    public const int ReadOnlyFieldNumber = 8;
    /// <summary>
    /// As in the string request, false is never written, so it cannot be told apart from unset.
    /// </summary>
    private bool readOnly_;
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ReadOnly {
      get { return readOnly_; }
      set {
        readOnly_ = value;
      }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as RegisterInt64ParameterRequest);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(RegisterInt64ParameterRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Stops at the first differing field, with IntRange compared through object.Equals so two
      // absent ranges count as equal.
      if (SchemaId != other.SchemaId) return false;
      if (Name != other.Name) return false;
      if (!object.Equals(Spec, other.Spec)) return false;
      if (!object.Equals(Range, other.Range)) return false;
      if (!object.Equals(Group, other.Group)) return false;
      if (Description != other.Description) return false;
      if (SampleText != other.SampleText) return false;
      if (ReadOnly != other.ReadOnly) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Only non-default fields contribute, so an all-default request hashes to 1 and equal
      // requests hash alike.
      int hash = 1;
      if (SchemaId.Length != 0) hash ^= SchemaId.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (spec_ != null) hash ^= Spec.GetHashCode();
      if (range_ != null) hash ^= Range.GetHashCode();
      if (group_ != null) hash ^= Group.GetHashCode();
      if (Description.Length != 0) hash ^= Description.GetHashCode();
      if (SampleText.Length != 0) hash ^= SampleText.GetHashCode();
      if (ReadOnly != false) hash ^= ReadOnly.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // The tag values match those of the string request, field number times 8 plus wire type,
      // because the layouts are the same.
      if (SchemaId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SchemaId);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Name);
      }
      if (spec_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Spec);
      }
      if (range_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Range);
      }
      if (group_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Group);
      }
      if (Description.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Description);
      }
      if (SampleText.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(SampleText);
      }
      if (ReadOnly != false) {
        output.WriteRawTag(64);
        output.WriteBool(ReadOnly);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must equal the bytes written by InternalWriteTo. For example, Name "ab" with ReadOnly true
      // costs (1 + 1 + 2) + (1 + 1) = 6.
      int size = 0;
      if (SchemaId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SchemaId);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (spec_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Spec);
      }
      if (range_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Range);
      }
      if (group_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Group);
      }
      if (Description.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Description);
      }
      if (SampleText.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SampleText);
      }
      if (ReadOnly != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(RegisterInt64ParameterRequest other) {
      if (other == null) {
        return;
      }
      // Empty strings and a false flag in other never overwrite values already set here.
      if (other.SchemaId.Length != 0) {
        SchemaId = other.SchemaId;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.spec_ != null) {
        if (spec_ == null) {
          Spec = new global::Autodesk.ParameterService.Grpc.Spec();
        }
        Spec.MergeFrom(other.Spec);
      }
      if (other.range_ != null) {
        if (range_ == null) {
          // A missing IntRange is created empty before merging, so this side takes all of other's
          // set range fields.
          Range = new global::Autodesk.ParameterService.Grpc.IntRange();
        }
        Range.MergeFrom(other.Range);
      }
      if (other.group_ != null) {
        if (group_ == null) {
          Group = new global::Autodesk.ParameterService.Grpc.Taxon();
        }
        Group.MergeFrom(other.Group);
      }
      if (other.Description.Length != 0) {
        Description = other.Description;
      }
      if (other.SampleText.Length != 0) {
        SampleText = other.SampleText;
      }
      if (other.ReadOnly != false) {
        ReadOnly = other.ReadOnly;
      }
      // Other's unknown fields are added to this request's set.
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads through InternalMergeFrom and overlays existing values instead of resetting them.
      input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // The loop runs until ReadTag returns 0 at the end of input.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unrecognized tags, or known numbers with an unexpected wire type, are preserved here
            // for re-serialization.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            SchemaId = input.ReadString();
            break;
          }
          case 18: {
            Name = input.ReadString();
            break;
          }
          case 26: {
            if (spec_ == null) {
              Spec = new global::Autodesk.ParameterService.Grpc.Spec();
            }
            input.ReadMessage(Spec);
            break;
          }
          case 34: {
            if (range_ == null) {
              // Repeated occurrences of field 4 merge into one IntRange rather than replacing it.
              Range = new global::Autodesk.ParameterService.Grpc.IntRange();
            }
            input.ReadMessage(Range);
            break;
          }
          case 42: {
            if (group_ == null) {
              Group = new global::Autodesk.ParameterService.Grpc.Taxon();
            }
            input.ReadMessage(Group);
            break;
          }
          case 50: {
            Description = input.ReadString();
            break;
          }
          case 58: {
            SampleText = input.ReadString();
            break;
          }
          case 64: {
            // The flag is read from a varint, and any nonzero value gives true.
            ReadOnly = input.ReadBool();
            break;
          }
        }
      }
    }

  }

}
