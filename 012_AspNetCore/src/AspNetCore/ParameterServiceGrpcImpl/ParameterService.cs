using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Autodesk.ParameterService.Grpc
{
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class Measurable : IMessage<Measurable>, IMessage, IEquatable<Measurable>, IDeepCloneable<Measurable>, IBufferMessage
  {
    private static readonly MessageParser<Measurable> _parser = new MessageParser<Measurable>(() => new Measurable());
    private UnknownFieldSet _unknownFields;

    public const int ApplicableUnitsFieldNumber = 1;
    private static readonly FieldCodec<Unit> _repeated_applicableUnits_codec = FieldCodec.ForMessage(10u, Unit.Parser);
    private readonly RepeatedField<Unit> applicableUnits_ = new RepeatedField<Unit>();

    public const int StorageUnitFieldNumber = 2;
    private Unit storageUnit_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<Measurable> Parser
    {
      get { return _parser; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor
    {
      get { return ParameterServiceReflection.Descriptor.MessageTypes[3]; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor
    {
      get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Measurable()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Measurable(Measurable other) : this()
    {
      applicableUnits_ = other.applicableUnits_.Clone();
      storageUnit_ = other.storageUnit_ != null ? other.storageUnit_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Measurable Clone()
    {
      return new Measurable(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public RepeatedField<Unit> ApplicableUnits
    {
      get { return applicableUnits_; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Unit StorageUnit
    {
      get { return storageUnit_; }
      set { storageUnit_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
      return Equals(other as Measurable);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(Measurable other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      if (!applicableUnits_.Equals(other.applicableUnits_))
        return false;
      if (!object.Equals(StorageUnit, other.StorageUnit))
        return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
      int hash = 1;
      hash ^= applicableUnits_.GetHashCode();
      if (storageUnit_ != null)
        hash ^= StorageUnit.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      applicableUnits_.WriteTo(ref output, _repeated_applicableUnits_codec);
      if (storageUnit_ != null)
      {
        output.WriteRawTag(18);
        output.WriteMessage(StorageUnit);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
      int size = 0;
      size += applicableUnits_.CalculateSize(_repeated_applicableUnits_codec);
      if (storageUnit_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(StorageUnit);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(Measurable other)
    {
      if (other == null)
        return;

      applicableUnits_.Add(other.applicableUnits_);
      if (other.storageUnit_ != null)
      {
        if (storageUnit_ == null)
          StorageUnit = new Unit();
        StorageUnit.MergeFrom(other.StorageUnit);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
        switch (tag)
        {
          case 10:
            applicableUnits_.AddEntriesFrom(ref input, _repeated_applicableUnits_codec);
            break;
          case 18:
            if (storageUnit_ == null)
              StorageUnit = new Unit();
            input.ReadMessage(StorageUnit);
            break;
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }

  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class Spec : IMessage<Spec>, IMessage, IEquatable<Spec>, IDeepCloneable<Spec>, IBufferMessage
  {
    private static readonly MessageParser<Spec> _parser = new MessageParser<Spec>(() => new Spec());
    private UnknownFieldSet _unknownFields;

    public const int TypeIdFieldNumber = 1;
    private string typeId_ = "";

    public const int NameFieldNumber = 2;
    private string name_ = "";

    public const int PrimitiveTypeFieldNumber = 3;
    private LegacyPrimitiveType primitiveType_;

    public const int MeasurableFieldNumber = 4;
    private Measurable measurable_;

    public const int SchemaFormatFieldNumber = 5;
    private SchemaFormat schemaFormat_;

    public const int DisciplineFieldNumber = 6;
    private Taxon discipline_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<Spec> Parser
    {
      get { return _parser; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor
    {
      get { return ParameterServiceReflection.Descriptor.MessageTypes[4]; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor
    {
      get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Spec()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Spec(Spec other) : this()
    {
      typeId_ = other.typeId_;
      name_ = other.name_;
      primitiveType_ = other.primitiveType_;
      measurable_ = other.measurable_ != null ? other.measurable_.Clone() : null;
      schemaFormat_ = other.schemaFormat_;
      discipline_ = other.discipline_ != null ? other.discipline_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Spec Clone()
    {
      return new Spec(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string TypeId
    {
      get { return typeId_; }
      set { typeId_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Name
    {
      get { return name_; }
      set { name_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public LegacyPrimitiveType PrimitiveType
    {
      get { return primitiveType_; }
      set { primitiveType_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Measurable Measurable
    {
      get { return measurable_; }
      set { measurable_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public SchemaFormat SchemaFormat
    {
      get { return schemaFormat_; }
      set { schemaFormat_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Taxon Discipline
    {
      get { return discipline_; }
      set { discipline_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
      return Equals(other as Spec);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(Spec other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      if (TypeId != other.TypeId)
        return false;
      if (Name != other.Name)
        return false;
      if (PrimitiveType != other.PrimitiveType)
        return false;
      if (!object.Equals(this.Measurable, other.Measurable))
        return false;
      if (this.SchemaFormat != other.SchemaFormat)
        return false;
      if (!object.Equals(Discipline, other.Discipline))
        return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
      int hash = 1;
      if (TypeId.Length != 0)
        hash ^= TypeId.GetHashCode();
      if (Name.Length != 0)
        hash ^= Name.GetHashCode();
      if (PrimitiveType != default(LegacyPrimitiveType))
        hash ^= PrimitiveType.GetHashCode();
      if (measurable_ != null)
        hash ^= this.Measurable.GetHashCode();
      if (this.SchemaFormat != default(SchemaFormat))
        hash ^= this.SchemaFormat.GetHashCode();
      if (discipline_ != null)
        hash ^= Discipline.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      if (TypeId.Length != 0)
      {
        output.WriteRawTag(10);
        output.WriteString(TypeId);
      }
      if (Name.Length != 0)
      {
        output.WriteRawTag(18);
        output.WriteString(Name);
      }
      if (PrimitiveType != default(LegacyPrimitiveType))
      {
        output.WriteRawTag(24);
        output.WriteEnum((int)PrimitiveType);
      }
      if (measurable_ != null)
      {
        output.WriteRawTag(34);
        output.WriteMessage(this.Measurable);
      }
      if (this.SchemaFormat != default(SchemaFormat))
      {
        output.WriteRawTag(40);
        output.WriteEnum((int)this.SchemaFormat);
      }
      if (discipline_ != null)
      {
        output.WriteRawTag(50);
        output.WriteMessage(Discipline);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
      int size = 0;
      if (TypeId.Length != 0)
        size += 1 + CodedOutputStream.ComputeStringSize(TypeId);
      if (Name.Length != 0)
        size += 1 + CodedOutputStream.ComputeStringSize(Name);
      if (PrimitiveType != default(LegacyPrimitiveType))
        size += 1 + CodedOutputStream.ComputeEnumSize((int)PrimitiveType);
      if (measurable_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(this.Measurable);
      if (this.SchemaFormat != default(SchemaFormat))
        size += 1 + CodedOutputStream.ComputeEnumSize((int)this.SchemaFormat);
      if (discipline_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(Discipline);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(Spec other)
    {
      if (other == null)
        return;

      if (other.TypeId.Length != 0)
        TypeId = other.TypeId;
      if (other.Name.Length != 0)
        Name = other.Name;
      if (other.PrimitiveType != default(LegacyPrimitiveType))
        PrimitiveType = other.PrimitiveType;
      if (other.measurable_ != null)
      {
        if (measurable_ == null)
          this.Measurable = new Measurable();
        this.Measurable.MergeFrom(other.Measurable);
      }
      if (other.SchemaFormat != default(SchemaFormat))
        this.SchemaFormat = other.SchemaFormat;
      if (other.discipline_ != null)
      {
        if (discipline_ == null)
          Discipline = new Taxon();
        Discipline.MergeFrom(other.Discipline);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
        switch (tag)
        {
          case 10:
            TypeId = input.ReadString();
            break;
          case 18:
            Name = input.ReadString();
            break;
          case 24:
            PrimitiveType = (LegacyPrimitiveType)input.ReadEnum();
            break;
          case 34:
            if (measurable_ == null)
              this.Measurable = new Measurable();
            input.ReadMessage(this.Measurable);
            break;
          case 40:
            this.SchemaFormat = (SchemaFormat)input.ReadEnum();
            break;
          case 50:
            if (discipline_ == null)
              Discipline = new Taxon();
            input.ReadMessage(Discipline);
            break;
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }

  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class IntRange : IMessage<IntRange>, IMessage, IEquatable<IntRange>, IDeepCloneable<IntRange>, IBufferMessage
  {
    private static readonly MessageParser<IntRange> _parser = new MessageParser<IntRange>(() => new IntRange());
    private UnknownFieldSet _unknownFields;

    public const int HasMinFieldNumber = 1;
    private bool hasMin_;

    public const int MinFieldNumber = 2;
    private long min_;

    public const int HasMaxFieldNumber = 3;
    private bool hasMax_;

    public const int MaxFieldNumber = 4;
    private long max_;

    public const int SchemaFormatFieldNumber = 5;
    private SchemaFormat schemaFormat_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<IntRange> Parser
    {
      get { return _parser; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor
    {
      get { return ParameterServiceReflection.Descriptor.MessageTypes[5]; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor
    {
      get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public IntRange()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public IntRange(IntRange other) : this()
    {
      hasMin_ = other.hasMin_;
      min_ = other.min_;
      hasMax_ = other.hasMax_;
      max_ = other.max_;
      schemaFormat_ = other.schemaFormat_;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public IntRange Clone()
    {
      return new IntRange(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasMin
    {
      get { return hasMin_; }
      set { hasMin_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public long Min
    {
      get { return min_; }
      set { min_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasMax
    {
      get { return hasMax_; }
      set { hasMax_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public long Max
    {
      get { return max_; }
      set { max_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public SchemaFormat SchemaFormat
    {
      get { return schemaFormat_; }
      set { schemaFormat_ = value; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
      return Equals(other as IntRange);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(IntRange other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      if (HasMin != other.HasMin)
        return false;
      if (Min != other.Min)
        return false;
      if (HasMax != other.HasMax)
        return false;
      if (Max != other.Max)
        return false;
      if (this.SchemaFormat != other.SchemaFormat)
        return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
      int hash = 1;
      if (HasMin)
        hash ^= HasMin.GetHashCode();
      if (Min != 0L)
        hash ^= Min.GetHashCode();
      if (HasMax)
        hash ^= HasMax.GetHashCode();
      if (Max != 0L)
        hash ^= Max.GetHashCode();
      if (this.SchemaFormat != default(SchemaFormat))
        hash ^= this.SchemaFormat.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      if (HasMin)
      {
        output.WriteRawTag(8);
        output.WriteBool(HasMin);
      }
      if (Min != 0L)
      {
        output.WriteRawTag(16);
        output.WriteInt64(Min);
      }
      if (HasMax)
      {
        output.WriteRawTag(24);
        output.WriteBool(HasMax);
      }
      if (Max != 0L)
      {
        output.WriteRawTag(32);
        output.WriteInt64(Max);
      }
      if (this.SchemaFormat != default(SchemaFormat))
      {
        output.WriteRawTag(40);
        output.WriteEnum((int)this.SchemaFormat);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
      int size = 0;
      if (HasMin)
        size += 1 + 1;
      if (Min != 0L)
        size += 1 + CodedOutputStream.ComputeInt64Size(Min);
      if (HasMax)
        size += 1 + 1;
      if (Max != 0L)
        size += 1 + CodedOutputStream.ComputeInt64Size(Max);
      if (this.SchemaFormat != default(SchemaFormat))
        size += 1 + CodedOutputStream.ComputeEnumSize((int)this.SchemaFormat);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(IntRange other)
    {
      if (other == null)
        return;

      if (other.HasMin)
        HasMin = other.HasMin;
      if (other.Min != 0L)
        Min = other.Min;
      if (other.HasMax)
        HasMax = other.HasMax;
      if (other.Max != 0L)
        Max = other.Max;
      if (other.SchemaFormat != default(SchemaFormat))
        this.SchemaFormat = other.SchemaFormat;
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
        switch (tag)
        {
          case 8:
            HasMin = input.ReadBool();
            break;
          case 16:
            Min = input.ReadInt64();
            break;
          case 24:
            HasMax = input.ReadBool();
            break;
          case 32:
            Max = input.ReadInt64();
            break;
          case 40:
            this.SchemaFormat = (SchemaFormat)input.ReadEnum();
            break;
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }
}
