/*
 * Holds a mesh as a protocol buffer message and converts it to and from the protobuf wire format.
 * Geometry can travel as repeated numeric lists (vertices, face corner counts, face corners,
 * normals, face colors) or as byte strings in the packed fields, alongside one RGBA color, two
 * flags and two counts. Writing goes from WriteTo into InternalWriteTo, whose output must be
 * exactly the byte count CalculateSize predicts. Parsing goes from MergeFrom(CodedInputStream)
 * into InternalMergeFrom, which dispatches on wire tags. Writing, sizing, hashing and merging
 * treat zero, false and empty as unset and skip them. Unrecognized tags are kept in _unknownFields
 * so they survive a round trip.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Autodesk.GeometryUtilitiesService.Grpc
{
    /// <summary>
    /// DebuggerDisplay shows the JSON text from ToString in place of the type name.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class MeshDataMsg : IMessage<MeshDataMsg>, IMessage, IEquatable<MeshDataMsg>, IDeepCloneable<MeshDataMsg>, IBufferMessage
    {
        /// <summary>
        /// Shared parser whose factory gives it an empty instance, which it then fills through the
        /// MergeFrom paths.
        /// </summary>
        private static readonly MessageParser<MeshDataMsg> _parser = new MessageParser<MeshDataMsg>(() => new MeshDataMsg());

        /// <summary>
        /// Stays null until a tag missing from the switch in InternalMergeFrom is read or merged
        /// in. Every use either checks for null or goes through UnknownFieldSet static helpers that
        /// accept null.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>
        /// Each wire tag used below is the field number shifted left three bits, ORed with the wire
        /// type. For example, ColorR is field 5 with wire type 1 (64-bit), so its tag is 5*8+1 =
        /// 41.
        /// </summary>
        public const int VerticesFieldNumber = 1;
        public const int FaceCornerCountsFieldNumber = 2;
        public const int FaceCornersFieldNumber = 3;
        public const int NormalsFieldNumber = 4;
        public const int ColorRFieldNumber = 5;
        public const int ColorGFieldNumber = 6;
        public const int ColorBFieldNumber = 7;
        public const int ColorAFieldNumber = 8;
        public const int HasColorFieldNumber = 9;
        public const int WantOutputColorInfoFieldNumber = 10;
        public const int FaceColorsFieldNumber = 11;
        public const int PackedVerticesFieldNumber = 12;
        public const int PackedFaceCornerCountsFieldNumber = 13;
        public const int PackedFaceCornersFieldNumber = 14;
        public const int PackedNormalsFieldNumber = 15;
        public const int PackedFaceColorsFieldNumber = 16;
        public const int VertexCountFieldNumber = 17;
        public const int FaceCountFieldNumber = 18;

        /// <summary>
        /// The codecs carry the packed tag (wire type 2). Vertices is field 1, giving 1*8+2 = 10,
        /// and face colors is field 11, giving 11*8+2 = 90. Writing with them emits one
        /// length-prefixed block per non-empty list.
        /// </summary>
        private static readonly FieldCodec<double> _repeated_vertices_codec = FieldCodec.ForDouble(10u);
        private static readonly FieldCodec<int> _repeated_faceCornerCounts_codec = FieldCodec.ForInt32(18u);
        private static readonly FieldCodec<int> _repeated_faceCorners_codec = FieldCodec.ForInt32(26u);
        private static readonly FieldCodec<double> _repeated_normals_codec = FieldCodec.ForDouble(34u);
        private static readonly FieldCodec<int> _repeated_faceColors_codec = FieldCodec.ForInt32(90u);

        /// <summary>
        /// The lists are readonly and changed only in place, so the collection a list property
        /// returns stays tied to this message. Only the copy constructor assigns new instances.
        /// </summary>
        private readonly RepeatedField<double> vertices_ = new RepeatedField<double>();
        private readonly RepeatedField<int> faceCornerCounts_ = new RepeatedField<int>();
        private readonly RepeatedField<int> faceCorners_ = new RepeatedField<int>();
        private readonly RepeatedField<double> normals_ = new RepeatedField<double>();
        /// <summary>
        /// Scalars start at their proto3 defaults, and a zero or false value cannot be told apart
        /// from one never set.
        /// </summary>
        private double colorR_;
        private double colorG_;
        private double colorB_;
        private double colorA_;
        private bool hasColor_;
        private bool wantOutputColorInfo_;
        private readonly RepeatedField<int> faceColors_ = new RepeatedField<int>();
        /// <summary>
        /// Byte fields start as ByteString.Empty and the setters reject null, so the Length checks
        /// below never meet a null.
        /// </summary>
        private ByteString packedVertices_ = ByteString.Empty;
        private ByteString packedFaceCornerCounts_ = ByteString.Empty;
        private ByteString packedFaceCorners_ = ByteString.Empty;
        private ByteString packedNormals_ = ByteString.Empty;
        private ByteString packedFaceColors_ = ByteString.Empty;
        private int vertexCount_;
        private int faceCount_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<MeshDataMsg> Parser => _parser;

        /// <summary>
        /// Metadata is looked up by position among the message types of
        /// CommonReflection.Descriptor, so index 3 is tied to the order of messages in that
        /// descriptor.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor => CommonReflection.Descriptor.MessageTypes[3];

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor => Descriptor;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public MeshDataMsg()
        {
        }

        /// <summary>
        /// Every list and the unknown-field set are cloned, so later edits to one message do not
        /// reach the other. The byte strings are assigned, so both messages refer to the same
        /// ByteString instances.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public MeshDataMsg(MeshDataMsg other) : this()
        {
            vertices_ = other.vertices_.Clone();
            faceCornerCounts_ = other.faceCornerCounts_.Clone();
            faceCorners_ = other.faceCorners_.Clone();
            normals_ = other.normals_.Clone();
            colorR_ = other.colorR_;
            colorG_ = other.colorG_;
            colorB_ = other.colorB_;
            colorA_ = other.colorA_;
            hasColor_ = other.hasColor_;
            wantOutputColorInfo_ = other.wantOutputColorInfo_;
            faceColors_ = other.faceColors_.Clone();
            packedVertices_ = other.packedVertices_;
            packedFaceCornerCounts_ = other.packedFaceCornerCounts_;
            packedFaceCorners_ = other.packedFaceCorners_;
            packedNormals_ = other.packedNormals_;
            packedFaceColors_ = other.packedFaceColors_;
            vertexCount_ = other.vertexCount_;
            faceCount_ = other.faceCount_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Satisfies IDeepCloneable with the same result as the copy constructor.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public MeshDataMsg Clone()
        {
            return new MeshDataMsg(this);
        }

        /// <summary>
        /// The list properties have no setter; callers change contents through the returned
        /// RepeatedField itself.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public RepeatedField<double> Vertices => vertices_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public RepeatedField<int> FaceCornerCounts => faceCornerCounts_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public RepeatedField<int> FaceCorners => faceCorners_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public RepeatedField<double> Normals => normals_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public double ColorR
        {
            get { return colorR_; }
            set { colorR_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public double ColorG
        {
            get { return colorG_; }
            set { colorG_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public double ColorB
        {
            get { return colorB_; }
            set { colorB_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public double ColorA
        {
            get { return colorA_; }
            set { colorA_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool HasColor
        {
            get { return hasColor_; }
            set { hasColor_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool WantOutputColorInfo
        {
            get { return wantOutputColorInfo_; }
            set { wantOutputColorInfo_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public RepeatedField<int> FaceColors => faceColors_;

        /// <summary>
        /// CheckNotNull throws on null, so assign ByteString.Empty to clear the field instead.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ByteString PackedVertices
        {
            get { return packedVertices_; }
            set { packedVertices_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ByteString PackedFaceCornerCounts
        {
            get { return packedFaceCornerCounts_; }
            set { packedFaceCornerCounts_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ByteString PackedFaceCorners
        {
            get { return packedFaceCorners_; }
            set { packedFaceCorners_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ByteString PackedNormals
        {
            get { return packedNormals_; }
            set { packedNormals_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ByteString PackedFaceColors
        {
            get { return packedFaceColors_; }
            set { packedFaceColors_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// The counts are stored on their own; nothing in this type checks them against the lists
        /// or byte fields.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int VertexCount
        {
            get { return vertexCount_; }
            set { vertexCount_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int FaceCount
        {
            get { return faceCount_; }
            set { faceCount_ = value; }
        }

        /// <summary>
        /// Anything that is not a MeshDataMsg becomes null through the as cast, and the typed
        /// overload reports null as unequal.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as MeshDataMsg);
        }

        /// <summary>
        /// Compares field by field and stops at the first difference. The colors use a bitwise
        /// double comparison, so NaN equals NaN while 0.0 and -0.0 differ. Byte strings compare by
        /// content. Unknown fields count too, so two messages that differ only in unparsed data are
        /// unequal.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(MeshDataMsg other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (!vertices_.Equals(other.vertices_)) return false;
            if (!faceCornerCounts_.Equals(other.faceCornerCounts_)) return false;
            if (!faceCorners_.Equals(other.faceCorners_)) return false;
            if (!normals_.Equals(other.normals_)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ColorR, other.ColorR)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ColorG, other.ColorG)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ColorB, other.ColorB)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ColorA, other.ColorA)) return false;
            if (HasColor != other.HasColor) return false;
            if (WantOutputColorInfo != other.WantOutputColorInfo) return false;
            if (!faceColors_.Equals(other.faceColors_)) return false;
            if (PackedVertices != other.PackedVertices) return false;
            if (PackedFaceCornerCounts != other.PackedFaceCornerCounts) return false;
            if (PackedFaceCorners != other.PackedFaceCorners) return false;
            if (PackedNormals != other.PackedNormals) return false;
            if (PackedFaceColors != other.PackedFaceColors) return false;
            if (VertexCount != other.VertexCount) return false;
            if (FaceCount != other.FaceCount) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// XORs together field hashes. Scalars and byte strings at their defaults are skipped, just
        /// as they are left off the wire. The lists always contribute, even when empty.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            hash ^= vertices_.GetHashCode();
            hash ^= faceCornerCounts_.GetHashCode();
            hash ^= faceCorners_.GetHashCode();
            hash ^= normals_.GetHashCode();
            // -0.0 compares equal to 0D, so a negative-zero color adds nothing here, and for the
            // same reason InternalWriteTo does not write it.
            if (ColorR != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ColorR);
            if (ColorG != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ColorG);
            if (ColorB != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ColorB);
            if (ColorA != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ColorA);
            if (HasColor) hash ^= HasColor.GetHashCode();
            if (WantOutputColorInfo) hash ^= WantOutputColorInfo.GetHashCode();
            hash ^= faceColors_.GetHashCode();
            if (PackedVertices.Length != 0) hash ^= PackedVertices.GetHashCode();
            if (PackedFaceCornerCounts.Length != 0) hash ^= PackedFaceCornerCounts.GetHashCode();
            if (PackedFaceCorners.Length != 0) hash ^= PackedFaceCorners.GetHashCode();
            if (PackedNormals.Length != 0) hash ^= PackedNormals.GetHashCode();
            if (PackedFaceColors.Length != 0) hash ^= PackedFaceColors.GetHashCode();
            if (VertexCount != 0) hash ^= VertexCount.GetHashCode();
            if (FaceCount != 0) hash ^= FaceCount.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Renders the message as JSON through the library's diagnostic formatter; this is the text
        /// the debugger display shows.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// WriteRawMessage calls back into IBufferMessage.InternalWriteTo below.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Writes fields in ascending field-number order and leaves out zero, false and empty
        /// values. CalculateSize must count exactly the same bytes, so any change here needs the
        /// matching change there.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            vertices_.WriteTo(ref output, _repeated_vertices_codec);
            faceCornerCounts_.WriteTo(ref output, _repeated_faceCornerCounts_codec);
            faceCorners_.WriteTo(ref output, _repeated_faceCorners_codec);
            normals_.WriteTo(ref output, _repeated_normals_codec);
            // Tag 41 is followed by the eight raw bytes of the double. The other three colors
            // follow the same pattern with tags 49, 57 and 65.
            if (ColorR != 0D)
            {
                output.WriteRawTag(41);
                output.WriteDouble(ColorR);
            }
            if (ColorG != 0D)
            {
                output.WriteRawTag(49);
                output.WriteDouble(ColorG);
            }
            if (ColorB != 0D)
            {
                output.WriteRawTag(57);
                output.WriteDouble(ColorB);
            }
            if (ColorA != 0D)
            {
                output.WriteRawTag(65);
                output.WriteDouble(ColorA);
            }
            // Booleans use the varint wire type, so field 9 gives 72 and field 10 gives 80. Only
            // true is written, as a single byte.
            if (HasColor)
            {
                output.WriteRawTag(72);
                output.WriteBool(HasColor);
            }
            if (WantOutputColorInfo)
            {
                output.WriteRawTag(80);
                output.WriteBool(WantOutputColorInfo);
            }
            faceColors_.WriteTo(ref output, _repeated_faceColors_codec);
            // Byte fields use wire type 2, so field 12 gives 12*8+2 = 98. WriteBytes writes a
            // length prefix before the data.
            if (PackedVertices.Length != 0)
            {
                output.WriteRawTag(98);
                output.WriteBytes(PackedVertices);
            }
            if (PackedFaceCornerCounts.Length != 0)
            {
                output.WriteRawTag(106);
                output.WriteBytes(PackedFaceCornerCounts);
            }
            if (PackedFaceCorners.Length != 0)
            {
                output.WriteRawTag(114);
                output.WriteBytes(PackedFaceCorners);
            }
            if (PackedNormals.Length != 0)
            {
                output.WriteRawTag(122);
                output.WriteBytes(PackedNormals);
            }
            // Field 16 gives tag 16*8+2 = 130, which needs two varint bytes. Its low seven bits
            // (2) plus the continuation bit make 130, and the remaining 1 is the second byte.
            if (PackedFaceColors.Length != 0)
            {
                output.WriteRawTag(130, 1);
                output.WriteBytes(PackedFaceColors);
            }
            // Field 17 with the varint type gives 136, written as (136, 1). FaceCount's tag 144 is
            // written the same way, as (144, 1).
            if (VertexCount != 0)
            {
                output.WriteRawTag(136, 1);
                output.WriteInt32(VertexCount);
            }
            if (FaceCount != 0)
            {
                output.WriteRawTag(144, 1);
                output.WriteInt32(FaceCount);
            }
            // Unknown fields are written after every known field, so data this type could not map
            // is passed on unchanged.
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        /// <summary>
        /// A one-byte tag costs 1 and a double 8, so a set ColorR adds 9. A 24-byte PackedVertices
        /// adds 1 for the tag plus ComputeBytesSize, which is one length byte plus 24, for 26 in
        /// all.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            size += vertices_.CalculateSize(_repeated_vertices_codec);
            size += faceCornerCounts_.CalculateSize(_repeated_faceCornerCounts_codec);
            size += faceCorners_.CalculateSize(_repeated_faceCorners_codec);
            size += normals_.CalculateSize(_repeated_normals_codec);
            if (ColorR != 0D) size += 1 + 8;
            if (ColorG != 0D) size += 1 + 8;
            if (ColorB != 0D) size += 1 + 8;
            if (ColorA != 0D) size += 1 + 8;
            // A bool costs one tag byte and one value byte.
            if (HasColor) size += 1 + 1;
            if (WantOutputColorInfo) size += 1 + 1;
            size += faceColors_.CalculateSize(_repeated_faceColors_codec);
            if (PackedVertices.Length != 0)
                size += 1 + CodedOutputStream.ComputeBytesSize(PackedVertices);
            if (PackedFaceCornerCounts.Length != 0)
                size += 1 + CodedOutputStream.ComputeBytesSize(PackedFaceCornerCounts);
            if (PackedFaceCorners.Length != 0)
                size += 1 + CodedOutputStream.ComputeBytesSize(PackedFaceCorners);
            if (PackedNormals.Length != 0)
                size += 1 + CodedOutputStream.ComputeBytesSize(PackedNormals);
            // Fields 16 to 18 have tag values of 128 or more, so their tags take 2 bytes. A
            // VertexCount of 5 adds 2+1 = 3. A negative count is sign-extended and costs 2+10.
            if (PackedFaceColors.Length != 0)
                size += 2 + CodedOutputStream.ComputeBytesSize(PackedFaceColors);
            if (VertexCount != 0)
                size += 2 + CodedOutputStream.ComputeInt32Size(VertexCount);
            if (FaceCount != 0)
                size += 2 + CodedOutputStream.ComputeInt32Size(FaceCount);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// A null other is ignored. Lists are appended, so merging concatenates vertex and face
        /// data. Scalars and byte strings are overwritten only when other holds a non-default
        /// value, so a merge can never reset a flag to false or a count to zero.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(MeshDataMsg other)
        {
            if (other == null)
                return;
            vertices_.Add(other.vertices_);
            faceCornerCounts_.Add(other.faceCornerCounts_);
            faceCorners_.Add(other.faceCorners_);
            normals_.Add(other.normals_);
            if (other.ColorR != 0D) ColorR = other.ColorR;
            if (other.ColorG != 0D) ColorG = other.ColorG;
            if (other.ColorB != 0D) ColorB = other.ColorB;
            if (other.ColorA != 0D) ColorA = other.ColorA;
            if (other.HasColor) HasColor = other.HasColor;
            if (other.WantOutputColorInfo) WantOutputColorInfo = other.WantOutputColorInfo;
            faceColors_.Add(other.faceColors_);
            if (other.PackedVertices.Length != 0) PackedVertices = other.PackedVertices;
            if (other.PackedFaceCornerCounts.Length != 0) PackedFaceCornerCounts = other.PackedFaceCornerCounts;
            if (other.PackedFaceCorners.Length != 0) PackedFaceCorners = other.PackedFaceCorners;
            if (other.PackedNormals.Length != 0) PackedNormals = other.PackedNormals;
            if (other.PackedFaceColors.Length != 0) PackedFaceColors = other.PackedFaceColors;
            if (other.VertexCount != 0) VertexCount = other.VertexCount;
            if (other.FaceCount != 0) FaceCount = other.FaceCount;
            // Unknown fields from both sides are combined, and the result stays null when neither
            // side has any.
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Adds onto whatever the message already holds rather than clearing it first.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads tags until ReadTag returns 0 at the end of input. A later occurrence of a scalar
        /// overwrites an earlier one, while the lists keep accumulating.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    // Any tag not listed, including a known field number with an unexpected wire
                    // type, goes into the unknown-field set instead of being dropped.
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    // Lists accept both encodings. Tag 9 is one unpacked double (wire type 1) and
                    // tag 10 a packed block (wire type 2), and AddEntriesFrom reads whichever the
                    // tag indicates. The pairs 16/18, 24/26, 33/34 and 88/90 work the same way.
                    case 9:
                    case 10:
                        vertices_.AddEntriesFrom(ref input, _repeated_vertices_codec);
                        break;
                    case 16:
                    case 18:
                        faceCornerCounts_.AddEntriesFrom(ref input, _repeated_faceCornerCounts_codec);
                        break;
                    case 24:
                    case 26:
                        faceCorners_.AddEntriesFrom(ref input, _repeated_faceCorners_codec);
                        break;
                    case 33:
                    case 34:
                        normals_.AddEntriesFrom(ref input, _repeated_normals_codec);
                        break;
                    case 41:
                        ColorR = input.ReadDouble();
                        break;
                    case 49:
                        ColorG = input.ReadDouble();
                        break;
                    case 57:
                        ColorB = input.ReadDouble();
                        break;
                    case 65:
                        ColorA = input.ReadDouble();
                        break;
                    case 72:
                        HasColor = input.ReadBool();
                        break;
                    case 80:
                        WantOutputColorInfo = input.ReadBool();
                        break;
                    case 88:
                    case 90:
                        faceColors_.AddEntriesFrom(ref input, _repeated_faceColors_codec);
                        break;
                    // Reading a byte field replaces the previous value rather than appending to
                    // it.
                    case 98:
                        PackedVertices = input.ReadBytes();
                        break;
                    case 106:
                        PackedFaceCornerCounts = input.ReadBytes();
                        break;
                    case 114:
                        PackedFaceCorners = input.ReadBytes();
                        break;
                    case 122:
                        PackedNormals = input.ReadBytes();
                        break;
                    // ReadTag returns the decoded varint, so the two bytes written as (130, 1)
                    // arrive here as 130. The same holds for 136 and 144.
                    case 130:
                        PackedFaceColors = input.ReadBytes();
                        break;
                    case 136:
                        VertexCount = input.ReadInt32();
                        break;
                    case 144:
                        FaceCount = input.ReadInt32();
                        break;
                }
            }
        }
    }
}
