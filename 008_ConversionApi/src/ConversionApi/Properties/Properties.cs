/*
 * Keeps an in-memory database of properties keyed by ID, which serializes to a JSON array and
 * validates each entry against the whole database. The abstract Property base holds the shared
 * fields, JSON keys and ID-based equality. PropertySet points at other entries through ValueId
 * items, while PropertySingle carries one ValueBase. Every value type writes a JSON object tagged
 * with a "type" string. Call Validate only after all referenced properties have been added,
 * because a set fails if any of its PropertyId references is not yet in the database.
 */
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI.Properties
{
    public class PropertyDatabase : IEnumerable<Property>
    {
        /// <summary>
        /// Keyed by Property.ID. Get(int), ToJSON and enumeration all follow the dictionary's own
        /// enumeration order, which .NET does not specify.
        /// </summary>
        private Dictionary<string, Property> _properties = new Dictionary<string, Property>();

        public PropertyDatabase() { }

        public void Add(Property property)
        {
            try
            {
                // Dictionary.Add throws ArgumentException for a duplicate key and is rewrapped
                // with the original as inner exception. A null ID raises ArgumentNullException,
                // which derives from ArgumentException, so it also surfaces as
                // DuplicateIdException.
                _properties.Add(property.ID, property);
            }
            catch (ArgumentException ex)
            {
                throw new Exceptions.DuplicateIdException("A property with the same id already exists in the database.", ex);
            }
        }

        public Property Get(string id)
        {
            // A null id makes ContainsKey throw ArgumentNullException before the not-found
            // exception can be raised.
            if (!_properties.ContainsKey(id))
            {
                throw new Exceptions.PropertyNotFoundException("No property with the given id exists in the database.");
            }

            return _properties[id];
        }

        /// <summary>
        /// Valid indexes run from 0 to Count-1. ElementAt walks the dictionary entries, so each
        /// call costs time proportional to the index.
        /// </summary>
        public Property Get(int ix)
        {
            if (ix < 0 || ix >= _properties.Count)
            {
                throw new Exceptions.PropertyNotFoundException("No property with the given index exists in the database.");
            }

            return _properties.ElementAt(ix).Value;
        }

        /// <summary>
        /// Both indexers delegate to Get, so they throw the same exceptions as the methods.
        /// </summary>
        public Property this[string id]
        {
            get { return Get(id); }
        }
        public Property this[int ix]
        {
            get { return Get(ix); }
        }

        public bool Contains(string id)
        {
            return _properties.ContainsKey(id);
        }

        /// <summary>
        /// Unlike Dictionary.Remove, which returns false for a missing key, this throws when the id
        /// is absent.
        /// </summary>
        public void Remove(string id)
        {
            if (!_properties.ContainsKey(id))
            {
                throw new Exceptions.PropertyNotFoundException("No property with the given id exists in the database.");
            }
            _properties.Remove(id);
        }

        /// <summary>
        /// Removal goes by ID only, so any Property object with the same ID removes the stored
        /// instance, even if it is a different object.
        /// </summary>
        public void Remove(Property property)
        {
            Remove(property.ID);
        }

        public int Count { get { return _properties.Count; } }
        public bool IsEmpty() { return _properties.Count == 0; }

        /// <summary>
        /// Writes one object per property in enumeration order. An empty database produces an empty
        /// array.
        /// </summary>
        public JArray ToJSON()
        {
            var arr = new JArray();
            foreach (var prop in _properties.Values)
            {
                arr.Add(prop.ToJSON());
            }

            return arr;
        }

        #region Enumerator

        /// <summary>
        /// Lazily yields the stored values. Adding or removing properties while this is being
        /// enumerated makes the dictionary enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<Property> GetEnumerator()
        {
            foreach (var p in _properties.Values)
            {
                yield return p;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Passes the database itself so that sets can check their references. The first invalid
        /// property throws and stops the loop.
        /// </summary>
        public void Validate()
        {
            foreach (var prop in _properties.Values)
            {
                prop.Validate(this);
            }
        }
    }

    public abstract class Property : IEquatable<Property>
    {
        private string _label;
        /// <summary>
        /// Both constructors overwrite this GUID default with their id argument, so a null or blank
        /// id is kept and only rejected later by Validate.
        /// </summary>
        public string ID { get; private set; } = System.Guid.NewGuid().ToString();

        public Property(string id)
        {
            ID = id;
        }

        public Property(string id, string label)
        {
            ID = id;
            _label = label;
        }

        public string SourceType { get; protected set; }

        /// <summary>
        /// Null means the visibility is unknown, and ToJSON then omits the "visible" key.
        /// </summary>
        public virtual Boolean? Visible { get; protected set; }

        public virtual string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }
        public virtual string TypeId { get; set; }
        public virtual string Description { get; set; }

        /// <summary>
        /// Two properties are equal when their IDs match, which keeps Equals consistent with
        /// GetHashCode below.
        /// </summary>
        public bool Equals(Property other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return ID == other.ID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Property);
        }

        public override int GetHashCode()
        {
            // If ID is null, this call throws NullReferenceException.
            return ID.GetHashCode();
        }

        /// <summary>
        /// "id" is always written. The other keys appear only when their value is not null or
        /// whitespace, so a Label of "  " is left out.
        /// </summary>
        internal virtual JObject ToJSON()
        {
            var jo = new JObject()
            {
                {"id", ID},
            };

            if (!String.IsNullOrWhiteSpace(TypeId))
            {
                jo["typeId"] = TypeId;
            }
            if (!String.IsNullOrWhiteSpace(Label))
            {
                jo["label"] = Label;
            }
            if (!String.IsNullOrWhiteSpace(Description))
            {
                jo["description"] = Description;
            }
            if (!String.IsNullOrWhiteSpace(SourceType))
            {
                jo["sourceType"] = SourceType;
            }
            if (Visible.HasValue)
            {
                jo["visible"] = Visible;
            }

            return jo;
        }

        /// <summary>
        /// The base check covers only the ID. Subclasses call it first and then add their own
        /// rules.
        /// </summary>
        internal virtual void Validate(PropertyDatabase database)
        {
            if (string.IsNullOrWhiteSpace(ID))
            {
                throw new Exceptions.PropertiesDataException("Property ID cannot be null or empty.");
            }
        }
    }

    public class PropertySet : Property
    {
        /// <summary>
        /// The constructor always replaces this initial empty set with its values argument.
        /// </summary>
        public ValueIdSet Values { get; } = new ValueIdSet();

        public PropertySet(string id, string label, ValueIdSet values)
           : base(id, label)
        {
            Values = values;
        }

        /// <summary>
        /// The setter always throws, so the label can only be given through the constructor.
        /// </summary>
        public override String Label
        {
            get
            {
                return base.Label;
            }
            set
            {
                throw new Exceptions.ReadOnlyPropertyException("Label on property set is read-only.");
            }
        }

        internal override JObject ToJSON()
        {
            var jo = base.ToJSON();
            // The "type" tag tells a set apart from a single in the serialized array.
            jo["type"] = "SET";
            jo["values"] = Values.ToJSON();

            return jo;
        }

        /// <summary>
        /// Checks run in this order: ID, label, non-empty Values, and then references. Only
        /// PropertyId entries are looked up in the database. For example, a set holding new
        /// ValueId("p2") fails unless "p2" was added, while ObjectId and Unknown entries are not
        /// checked.
        /// </summary>
        internal override void Validate(PropertyDatabase database)
        {
            base.Validate(database);
            if (string.IsNullOrWhiteSpace(Label))
            {
                throw new Exceptions.PropertiesDataException("PropertySet label cannot be null or empty.");
            }
            if (Values.Count == 0)
            {
                throw new Exceptions.PropertiesDataException("PropertySet cannot be empty.");
            }

            foreach (var valueId in Values)
            {
                if (valueId.Type == ValueId.TypeEnum.PropertyId && !database.Contains(valueId.ID))
                {
                    throw new Exceptions.PropertyDefinitionException("The id '" + valueId.ID + "' that does not exist in the property database.");
                }
            }
        }
    }

    /// <summary>
    /// Only the third constructor sets Visible. The other two leave it null, so their JSON has no
    /// "visible" key.
    /// </summary>
    public class PropertySingle : Property
    {
        public PropertySingle(string id, string label, ValueBase value)
            : base(id, label)
        {
            Value = value;
        }

        public PropertySingle(string id, string label, ValueBase value, string sourceType)
            : base(id, label)
        {
            Value = value;
            SourceType = sourceType;
        }

        public PropertySingle(string id, string label, ValueBase value, string sourceType, bool visible)
           : base(id, label)
        {
            Value = value;
            SourceType = sourceType;
            Visible = visible;
        }

        public override String Label
        {
            get
            {
                return base.Label;
            }
            set
            {
                throw new Exceptions.ReadOnlyPropertyException("Label on property single is read-only.");
            }
        }

        /// <summary>
        /// Get-only, so it is fixed by whichever constructor ran.
        /// </summary>
        public ValueBase Value { get; }


        internal override JObject ToJSON()
        {
            var jo = base.ToJSON();
            jo["type"] = "SINGLE";
            jo["value"] = Value.ToJSON();

            return jo;
        }
        internal override void Validate(PropertyDatabase database)
        {
            base.Validate(database);
            if (string.IsNullOrWhiteSpace(Label))
            {
                throw new Exceptions.PropertiesDataException("PropertySingle label cannot be null or empty.");
            }
            if (Value == null)
            {
                throw new Exceptions.PropertiesDataException("PropertySingle value cannot be null.");
            }
        }
    }

    /// <summary>
    /// The internal abstract ToJSON cannot be implemented outside this assembly, so new value kinds
    /// can only be derived here.
    /// </summary>
    public abstract class ValueBase
    {
        internal abstract JObject ToJSON();

        protected ValueBase() { }
    }

    internal class ValueBinary : ValueBase
    {
        public ValueBinary(byte[] value)
        {
            Value = value;
        }
        public byte[] Value { get; }

        /// <summary>
        /// Only the type tag is written, and the byte contents are not serialized.
        /// </summary>
        internal override JObject ToJSON()
        {
            return new JObject()
            {
                {"type", "BINARY"},
            };
        }
    }

    public class ValueBool : ValueBase
    {
        public ValueBool(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        internal override JObject ToJSON()
        {
            return new JObject()
            {
                { "type", "BOOL" },
                { "value", Value },
            };
        }
    }

    internal class ValueBounded : ValueBase
    {
        public ValueBounded(ValueBase lowerBound, ValueBase upperBound, ValueBase currentSetValue)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
            CurrentSetValue = currentSetValue;
        }

        public ValueBase LowerBound { get; private set; }
        public ValueBase UpperBound { get; private set; }
        public ValueBase CurrentSetValue { get; private set; }

        /// <summary>
        /// Each bound and the current value serialize as nested value objects under hyphenated
        /// keys.
        /// </summary>
        internal override JObject ToJSON()
        {
            return new JObject()
            {
                {"type", "BOUNDED"},
                {"lower-bound", LowerBound.ToJSON()},
                {"upper-bound", UpperBound.ToJSON()},
                {"current-value", CurrentSetValue.ToJSON()},
            };
        }
    }

    public class ValueDouble : ValueBase
    {
        public ValueDouble(Double value)
        {
            Value = value;
        }
        public Double Value { get; }

        internal override JObject ToJSON()
        {
            return new JObject()
            {
                { "type", "DOUBLE" },
                { "value", Value },
            };
        }
    }

    public class ValueEnum : ValueBase
    {
        /// <summary>
        /// Values are kept in insertion order, and ValueAt indexes into this order.
        /// </summary>
        private List<string> _enumValues = new List<string>();

        public ValueEnum(string enumSchemaTypeId)
        {
            EnumSchemaTypeId = enumSchemaTypeId;
        }

        public string EnumSchemaTypeId { get; private set; }

        /// <summary>
        /// Uniqueness is checked by a linear List.Contains search that compares case-sensitively,
        /// and a repeated value throws.
        /// </summary>
        public void AddValue(string value)
        {
            if (_enumValues.Contains(value))
            {
                throw new Exceptions.PropertiesDataException("Enum values must be unique.");
            }

            _enumValues.Add(value);
        }

        public string ValueAt(int index)
        {
            if (index < 0 || index >= _enumValues.Count)
            {
                throw new Exceptions.PropertiesDataException("Enum value index out of range.");
            }

            return _enumValues[index];
        }

        public string this[int index]
        {
            get
            {
                return ValueAt(index);
            }
        }

        public int Count
        {
            get { return _enumValues.Count; }
        }

        /// <summary>
        /// Values are written as a JSON array in the order they were added.
        /// </summary>
        internal override JObject ToJSON()
        {
            return new JObject()
            {
                { "type", "ENUM" },
                { "enumSchemaTypeId", EnumSchemaTypeId },
                { "values", JArray.FromObject(_enumValues) },
            };
        }
    }

    public class ValueId : ValueBase
    {
        public enum TypeEnum
        {
            Unknown,
            ObjectId,
            PropertyId
        }

        /// <summary>
        /// The type defaults to PropertyId, which is the only type PropertySet.Validate looks up in
        /// the database.
        /// </summary>
        public ValueId(string id, TypeEnum type = TypeEnum.PropertyId)
        {
            ID = id;
            Type = type;
        }

        public string ID { get; private set; }
        public TypeEnum Type { get; private set; }

        /// <summary>
        /// The enum name is upper-cased, so PropertyId serializes as "PROPERTYID".
        /// </summary>
        internal override JObject ToJSON()
        {
            return new JObject()
            {
                { "type", "VALUEID" },
                { "value-id", ID },
                { "value-type", Type.ToString().ToUpper() },
            };
        }
    }
}
