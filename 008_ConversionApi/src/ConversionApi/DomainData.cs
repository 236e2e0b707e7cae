using System;

using Newtonsoft.Json.Linq;

using Autodesk.GeometryUtilities.ConversionAPI;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// DomainData holds non-specific data for supported DomainData types.
    /// </summary>
    public abstract class DomainData : IEquatable<DomainData>
    {
        /// <summary>
        /// Each subclass constructor sets this. The setter is public, so callers can still change
        /// it afterwards.
        /// </summary>
        private DomainDataType _type;

        public DomainData()
        {
        }

        #region Public API

        /// <summary>
        /// The type of this domain data.
        /// </summary>
        public DomainDataType TYPE
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        #endregion
        #region Util Functionality

        /// <summary>
        /// Two domain data items are equal when they have the same TYPE.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DomainData other)
        {
            // Equality compares only TYPE. Two AECObjectData with different DomainType strings are
            // therefore equal.
            if ( other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (TYPE != other.TYPE)
            {
                return false;
            }
            return (TYPE == other.TYPE);
        }

        public override bool Equals(object obj)
        {
            // A null argument, or one that is not a DomainData, gives false.
            var objasDD = (obj as DomainData);
            return (objasDD != null) && Equals(objasDD);
        }

        /// <summary>
        /// Gets a JSON representation of this item.
        /// </summary>
        /// <returns>A JSON representation of this item.</returns>
        internal virtual JObject ToJSON()
        {
            // The type is written as the enum's integer value, so renumbering DomainDataType
            // changes the JSON.
            return new JObject() { ["type"] = (int)TYPE };
        }

        /// <summary>
        /// Validates this Domain Data.  It is being done at a higher level. 
        /// </summary>

        internal virtual void Validate()
        {
        }
        #endregion
    }

    /// <summary>
    /// Purpose of the AECObjectData parameters not clearly understood a this point.
    /// </summary>
    public class AECObjectData : DomainData
    {
        /// <summary>
        /// Overoading default constructor to set the TYPE.
        /// </summary>
        public AECObjectData() : base()
        {
            // Sets the discriminator that Equals and ToJSON rely on.
            TYPE = DomainDataType.AEC_OBJECT_DATA;
        }

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string DomainSubType { get; set; } = "";

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string DomainType { get; set; } = "";

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string SourceDomainType { get; set; } = "";

        internal override JObject ToJSON()
        {
            JObject json = base.ToJSON();

            // Null, empty or whitespace strings are omitted rather than written. A reader must
            // treat a missing key as empty.
            if (!string.IsNullOrWhiteSpace(DomainSubType))
            {
                json["domainSubType"] = DomainSubType;
            }
            if (!string.IsNullOrWhiteSpace(DomainType))
            {
                json["domainType"] = DomainType;
            }
            if (!string.IsNullOrWhiteSpace(SourceDomainType))
            {
                json["sourceDomainType"] = SourceDomainType;
            }
            return json;
        }

        internal override void Validate()
        {
            base.Validate();
        }

    }

    /// <summary>
    /// Purpose of the AECTypeObjectData parameters not clearly understood a this point.
    /// </summary>
    public class AECTypeObjectData : DomainData
    {

        /// <summary>
        /// Overoading default constructor to hard set the TYPE!
        /// </summary>
        public AECTypeObjectData() : base()
        {
            // Sets the discriminator that Equals and ToJSON rely on.
            TYPE = DomainDataType.AEC_TYPE_OBJECT_DATA;
        }

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string DomainSubType { get; set; } = "";

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string DomainType { get; set; } = "";

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string SourceDomainType { get; set; } = "";

        internal override JObject ToJSON()
        {
            JObject json = base.ToJSON();

            // Same rule as AECObjectData: blank strings are left out of the JSON.
            if (!string.IsNullOrWhiteSpace(DomainSubType))
            {
                json["domainSubType"] = DomainSubType;
            }
            if (!string.IsNullOrWhiteSpace(DomainType))
            {
                json["domainType"] = DomainType;
            }
            if (!string.IsNullOrWhiteSpace(SourceDomainType))
            {
                json["sourceDomainType"] = SourceDomainType;
            }
            return json;
        }
        internal override void Validate()
        {
            base.Validate();
        }

    }

    /// <summary>
    /// Purpose of the AECGuidTagData parameters not clearly understood a this point.
    /// </summary>
    public class AECGuidTagData : DomainData
    {
        /// <summary>
        /// Overoading default constructor to set the TYPE!
        /// </summary>
        public AECGuidTagData() : base()
        {
            // Sets the discriminator that Equals and ToJSON rely on.
            TYPE = DomainDataType.AEC_GUID_TAG_DATA;
        }

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string Guid { get; set; } = string.Empty;

        /// <summary>
        /// To be clear, the Retrieval of the field can be null or empty, 
        /// but we don't set it to null here.
        /// </summary>
        public string Tag { get; set; } = string.Empty;

        internal override JObject ToJSON()
        {
            JObject json = base.ToJSON();

            // A blank Guid or Tag is omitted from the JSON.
            if (!string.IsNullOrWhiteSpace(Guid))
            {
                json["guid"] = Guid;
            }
            if (!string.IsNullOrWhiteSpace(Tag))
            {
                json["tag"] = Tag;
            }
            return json;
        }
        internal override void Validate()
        {
            base.Validate();
        }

    }
}
