using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// List container for Geometry objects.
    /// </summary>
    public class GeometryArray<T> : List<T> where T : Geometry.Geometry
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GeometryArray() : base() { }

        /// <summary>
        /// Parse to this container from the JSON token for a Geometry or Curve array.
        /// </summary>
        /// <param name="jsonToken"></param>
        /// <param name="propName"></param>
        public GeometryArray(JToken jsonToken, string propName)
        {
            FromHFDMArray(jsonToken, propName);
        }

        /// <summary>
        /// Create an HFDM representation of this container.
        /// </summary>
        /// <param name="propName"></param>
        internal JObject ToHFDMArray(string propName)
        {
            JArray objectArray = new JArray();
            // Each element is written with its type id so BaseFromObjectTypeId can rebuild the
            // concrete type on read.
            this.ForEach(obj => objectArray.Add(obj.ToChangeSetJSON(true)));
            return objectArray.ToHFDMArray(propName);
        }

        /// <summary>
        /// Parse this container from a JToken of HFDM Geometry of Curve array
        /// </summary>
        /// <param name="jsonToken"></param>
        /// <param name="propName"></param>
        internal void FromHFDMArray(JToken jsonToken, string propName)
        {
            // Existing items are cleared first, so parsing replaces the contents instead of
            // appending.
            Clear();
            foreach (var objToken in jsonToken.FromHFDMArray(propName))
            {
                try
                {
                    // Only JSONUnknownTypeException is skipped, so unknown entries are dropped and
                    // Count can be lower than the source. A known type that is not T throws
                    // InvalidCastException, which propagates.
                    this.Add((T)ObjectFactory.BaseFromObjectTypeId(objToken));
                }
                catch (JSONUnknownTypeException)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Compare two geometry arrays for equality.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is GeometryArray<T> coll))
            {
                return false;
            }
            // Equal counts are required, but element order is ignored; each item only has to be
            // found somewhere in the other array.
            if (this.Count != coll.Count)
            {
                return false;
            }

            foreach (var item in this)
            {
                if (coll.Find(it => it.Equals(item)) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inovke the validation method for each geometry in the container.
        /// </summary>
        public void Validate()
        {
            // Validation stops at the first geometry that throws.
            foreach (var geom in this)
            {
                geom.Validate();
            }
        }
    }
}
