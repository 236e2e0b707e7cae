using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.ConversionAPI.Properties
{
  /// <summary>
  /// Keeps insertion order and accepts duplicates. At and the indexer are bounds-checked.
  /// </summary>
  public class ValueIdSet : ValueBase, IEnumerable<ValueId>
  {
    private List<ValueId> _values = new List<ValueId>();

    #region construction
    /// <summary>
    /// Constructor.
    /// </summary>
    public ValueIdSet()
    {
    }
    #endregion

    #region public methods
    /// <summary>
    /// Adds a ValueId to collection.
    /// </summary>
    /// <param name="valueId"></param>
    public void Add(ValueId valueId)
    {
      _values.Add(valueId);
    }

    /// <summary>
    /// Returns ValueId at specified 0-based index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    /// <exception cref="PropertiesDataException"></exception>
    public ValueId At(int index)
    {
      // Out-of-range access raises PropertiesDataException rather than the list's own exception;
      // the indexer shares this path.
      if (index < 0 || index >= _values.Count)
      {
        throw new PropertiesDataException("ValueIdSet index out of range.");
      }

      return _values[index];
    }
    #endregion

    #region properties
    /// <summary>
    /// Returns ValueId at specified 0-based index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public ValueId this[int index]
    {
      get { return At(index); }
    }

    /// <summary>
    /// Returns count of vector.
    /// </summary>
    public int Count
    {
      get { return _values.Count; }
    }
    #endregion

    #region JSON conversions
    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      JObject result = new JObject();
      result["type"] = "VALUEIDSET";
      // JArray.Add given a list adds each element on its own, so "values" is a flat array of
      // ValueId objects, not a nested array.
      result["values"] = new JArray();
      (result["values"] as JArray).Add(_values.ConvertAll(valueId => valueId.ToJSON()));

      return result;
    }
    #endregion

    #region IEnumerable implementation
    public IEnumerator<ValueId> GetEnumerator()
    {
      // Iterates the live list, so adding items while enumerating makes List throw
      // InvalidOperationException.
      foreach (var key in _values)
      {
        yield return key;
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion
  }

  /// <summary>
  /// A class that encapsulates a 32-bit integer.
  /// </summary>
  public class ValueInt : ValueBase
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="value"></param>
    public ValueInt(int value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns value.
    /// </summary>
    public int Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "INT";
      result["value"] = Value;

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a raw JSON value.
  /// </summary>
  internal class ValueJSON : ValueBase
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="jsonString">The raw JSON data.</param>
    public ValueJSON(string jsonString)
    {
      Value = jsonString;
    }

    /// <summary>
    /// Returns value.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "JSON";
      // The raw JSON is stored as a string token, not parsed, so it is written quoted and escaped.
      result["value"] = Value;

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a 64-bit integer.
  /// </summary>
  public class ValueLong : ValueBase
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="value"></param>
    public ValueLong(long value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns value.
    /// </summary>
    public long Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "LONG";
      result["value"] = Value;

      return result;
    }
  }

  /// <summary>
  /// A class that encapulates a double value.
  /// </summary>
  public class ValueMeasure : ValueBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="value"></param>
    public ValueMeasure(ValueBase value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns value
    /// </summary>
    public ValueBase Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "MEASURE";
      // Nests the inner value's full JSON, with its own type tag, so the wrapped kind survives.
      // Value must be non-null, or this throws.
      result["value"] = Value.ToJSON();

      return result;
    }
  }

  /// <summary>
  /// A class that encapulates a double value with a unit type.
  /// </summary>
  public class ValueMeasureWithUnit : ValueMeasure
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="value"></param>
    /// <param name="units"></param>
    public ValueMeasureWithUnit(ValueBase value, UnitType units)
      : base(value)
    {
      Units = units;
    }

    /// <summary>
    /// Returns units
    /// </summary>
    public UnitType Units { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      string unitsStandard = UnitTypeSchemaMap.ToStringRepresentation(Units);
      // Units whose schema string lacks this prefix construct fine but throw SchemaException only
      // when serialised.
      if (!unitsStandard.StartsWith("autodesk.unit"))
      {
        throw new SchemaException("Unsupported units specified to MeasureWithUnits");
      }
      var result = new JObject();
      result["type"] = "MEASUREWITHUNIT";
      result["value"] = Value.ToJSON();
      result["units"] = unitsStandard;

      return result;
    }
  }

  /// <summary>
  /// A class that represents a NULL value.
  /// </summary>
  public class ValueNull : ValueBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ValueNull()
    {
    }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      // NULL has no "value" key.
      result["type"] = "NULL";

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a 2D point.
  /// </summary>
  public class ValuePoint2d : ValueBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="value"></param>
    public ValuePoint2d(Point2d value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns point value.
    /// </summary>
    public Point2d Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "POINT2D";
      // Written as [X, Y] in that order; ValuePoint3d appends Z.
      result["value"] = new JArray();
      (result["value"] as JArray).Add(Value.X);
      (result["value"] as JArray).Add(Value.Y);

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a 3D point.
  /// </summary>
  public class ValuePoint3d : ValueBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="value"></param>
    public ValuePoint3d(Point3d value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns point value.
    /// </summary>
    public Point3d Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "POINT3D";
      result["value"] = new JArray();
      (result["value"] as JArray).Add(Value.X);
      (result["value"] as JArray).Add(Value.Y);
      (result["value"] as JArray).Add(Value.Z);

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a string value.
  /// </summary>
  public class ValueString : ValueBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="value"></param>
    public ValueString(string value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns point value.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "STRING";
      result["value"] = Value;

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a value representing time values.
  /// </summary>
  internal class ValueTime : ValueBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="value"></param>
    public ValueTime(DateTime value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns time value.
    /// </summary>
    public DateTime Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "TIME";
      // DateTime.ToString() uses the current culture, so the text depends on the machine's culture
      // settings.
      result["value"] = Value.ToString();

      return result;
    }
  }

  /// <summary>
  /// A class that encapsulates a 32-bit unsigned integer.
  /// </summary>
  public class ValueUInt : ValueBase
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="value"></param>
    public ValueUInt(uint value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns value.
    /// </summary>
    public uint Value { get; }

    /// <summary>
    /// Serializes object to JSON, using ACM JSON schema.
    /// </summary>
    /// <returns>JSON object.</returns>
    internal override JObject ToJSON()
    {
      var result = new JObject();
      result["type"] = "UINT";
      result["value"] = Value;

      return result;
    }
  }
}
