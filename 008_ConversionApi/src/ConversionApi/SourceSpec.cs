/*
 * Describes one conversion source through its ID, label, length units, transform and attached
 * domain data. Concrete subclasses supply SourceFormat and may extend ToJSON and Validate. Two
 * specs compare equal when their IDs match. ToJSON writes only the values that differ from their
 * defaults, and Validate rejects null domain-data entries before validating the rest.
 */
using System;
using System.Collections.Generic;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public abstract class SourceSpec : IEquatable<SourceSpec>
    {
        private string _id = System.Guid.NewGuid().ToString();
        public Matrix3d Transform { get; set; } = Matrix3d.Identity;

        private List<DomainData> _domainDataList = new List<DomainData>();

        public SourceSpec() { }

        public string ID
        {
            get { return _id; }
            // A null or whitespace assignment is replaced by a new GUID, so ID is never blank and
            // Equals and GetHashCode always have a key.
            set { _id = string.IsNullOrWhiteSpace(value) ? System.Guid.NewGuid().ToString() : value; }
        }

        public string Label { get; set; }

        public Autodesk.GeometryUtilities.ConversionAPI.UnitType LengthUnits { get; set; }


        public List<DomainData> DomainDataList
        {
            get { return _domainDataList; }
            // Assigning null yields a fresh empty list. A list set here may still contain null
            // entries, which AttachDomainData would reject.
            set { _domainDataList = value ?? new List<DomainData>(); }
        }


        public abstract DataFormat SourceFormat { get; }

        public void AttachDomainData(DomainData domainData)
        {
            if (domainData == null)
            {
                throw new ArgumentNullException(nameof(domainData), "Domain data cannot be null.");
            }
            _domainDataList.Add(domainData);
        }


        public bool Equals(SourceSpec other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return ID == other.ID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SourceSpec);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        internal virtual JObject ToJSON()
        {
            // The using block disposes the APSJSONFormatChanger when serialization ends, even if
            // an exception is thrown.
            using (new Internal.APSJSONFormatChanger())
            {
                var so = new JObject();

                so["id"] = ID;
                if (Label != null)
                {
                    so["label"] = Label;
                }

                // Units are written as the integer enum value and left out when Undefined.
                if (LengthUnits != UnitType.Undefined)
                {
                    so["units"] = (Int32)LengthUnits;
                }

                // The transform is written only when it is not the identity.
                if (this.Transform != Matrix3d.Identity)
                {
                    var mat = new PrimitivesAPI.IO.Math.Matrix3d();
                    mat.Data = this.Transform;
                    so["transform"] = mat.ToJSON(false);
                }

                // Null entries are skipped here, so a list holding only nulls still writes an
                // empty array, whereas Validate would reject it.
                if (_domainDataList.Count > 0)
                {
                    var ja = new JArray();
                    foreach (var dd in _domainDataList)
                    {
                        if (dd != null)
                        {
                            var jd = dd.ToJSON();
                            ja.Add(jd);
                        }
                    }

                    so["domain-data-list"] = ja;
                }

                return so;
            }
        }

        /// <summary>
        /// The base version checks only domain data. The format, multi flag and ID set are
        /// available to overriding implementations.
        /// </summary>
        internal virtual void Validate(Internal.FullContext context, DataFormat targetFormat, bool isMulti, Internal.SourceSpecSet idSet)
        {
            foreach (var data in _domainDataList)
            {
                if (data == null)
                {
                    throw new Exceptions.ValidationException("Domain data in the list cannot be null.");
                }

                data.Validate();
            }
        }

        internal enum DataSourceType { File, GeometryData, Instance, MultiSource, Group };
    }
}
