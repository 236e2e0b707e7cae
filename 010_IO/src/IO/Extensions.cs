using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    namespace IO
    {
        namespace JSON
        {
            /// <summary>
            /// Extensions to JSON class members to make looking up members easier.
            /// </summary>
            public static class Extensions
            {
                /// <summary>
                /// Determine if any property in a JObject has the specified TypeId.
                /// </summary>
                public static bool ContainsKeyOfType(this JObject jsonObj, TypeId typeId)
                {
                    foreach (JProperty prop in jsonObj.Properties())
                    {
                        // The match goes through TypeId's == against the raw property name, so the
                        // matching rule is whatever that operator defines, not plain string
                        // equality.
                        if (typeId == prop.Name) return true;
                    }
                    return false;
                }

                /// <summary>
                /// Determine if any property in a Dictionary has the specified TypeId.
                /// </summary>
                public static bool ContainsKeyOfType(this Dictionary<string, object> entries, TypeId typeId)
                {
                    foreach (KeyValuePair<string, object> entry in entries)
                    {
                        if (typeId == entry.Key) return true;
                    }
                    return false;
                }

                /// <summary>
                /// Find the value in a Dictionary for the specified TypeId.
                /// </summary>
                public static object GetValueOfType(this Dictionary<string, object> entries, TypeId typeId)
                {
                    foreach (KeyValuePair<string, object> entry in entries)
                    {
                        // The first matching key wins. A null return means either no match or a
                        // stored null; use ContainsKeyOfType to tell them apart.
                        if (typeId == entry.Key) return entry.Value;
                    }
                    return null;
                }

                /// <summary>
                /// Return the version and related JSON token of the property with the Specified TypeId
                /// </summary>
                public static (string version, JToken jsonToken) LookupTypedProperty(this JObject jsonObj, TypeId typeId)
                {
                    foreach (JProperty prop in jsonObj.Properties())
                    {
                        // The version is taken from the matched property's own name, not from
                        // typeId. If nothing matches, both parts are null.
                        var pTypeId = new TypeId(prop.Name);
                        if (typeId == pTypeId) return (pTypeId.Version, prop.Value); 
                    }
                    return (null, null);
                }

                /// <summary>
                /// Return the version and related JSON value of an array property with the Specified TypeId
                /// </summary>
                public static (string version, JToken jsonToken) LookupTypedArrayProperty(this JObject jsonObj, TypeId typeId) 
                { 
                    foreach (JProperty prop in jsonObj.Properties())
                    {
                        // Only names beginning "array<" are considered. A plain property that
                        // would otherwise match typeId is skipped.
                        if(prop.Name.StartsWith("array<"))
                        {
                            var start = prop.Name.IndexOf('<');
                            var end = prop.Name.IndexOf('>');
                            if(start == -1 || end == -1)
                            {
                                throw new ArgumentException("Badly formed array property.");
                            }
                            var pTypeId = new TypeId(prop.Name);    
                            if (typeId == pTypeId) return (pTypeId.Version, prop.Value);
                        }
                    }
                    return (null, null);
                }

                /// <summary>
                /// Add a typeId property to the JSONOBject if includeTypeId is on.
                /// </summary>
                public static JObject ConditionallyType(this JObject jsonObj, TypeId typeId, bool includeTypeId)
                {
                    if (includeTypeId)
                    {
                        // Any existing type id key is overwritten.
                        jsonObj[TypeIds.TypeIdKey] = typeId.FullId;
                    }
                    return jsonObj;
                }

                /// <summary>
                /// Return the array object from the JSON.
                /// </summary>
                public static JArray FromArrayObject(this JToken jsonToken, string propertyName, TypeId typeId)
                {
                    // jsonToken must be a JObject that holds a matching array property. Otherwise
                    // the lookup yields a null token and FromHFDMArray cannot read it.
                    return ((JObject)jsonToken).LookupTypedArrayProperty(typeId).jsonToken.FromHFDMArray(propertyName);
                }

                /// <summary>
                /// Build a typed array object with the specified propertyName.
                /// </summary>
                public static JObject ToArrayObject(this JArray jsonArray, string propertyName, TypeId typeId)
                {
                    return new JObject() { [typeId.FullArrayId] = jsonArray.ToHFDMArray(propertyName) };
                }

                /// <summary>
                /// Build a standard HFDM style array under the specified propertyName.
                /// </summary>
                public static JObject ToHFDMArray(this JArray jsonArray, string propertyName)
                {
                    return new JObject() { [propertyName] = jsonArray.ToHFDMArray() };
                }

                /// <summary>
                /// Wrap the array in a standard HFDM style insert object.
                /// </summary>
                public static JObject ToHFDMArray(this JArray jsonArray)
                {
                    // Produces { "insert": [ [ 0, jsonArray ] ] }. FromHFDMArray reads back
                    // element [0][1], so the two shapes must change together.
                    return new JObject()
                            {
                                ["insert"] = new JArray()
                                    {
                                        new JArray()
                                        {   0,
                                            jsonArray
                                        }
                                    }
                            };
                }

                /// <summary>
                /// Fetch the property value in a standard HFDM style array
                /// </summary>
                public static JArray FromHFDMArray(this JToken jsonToken, string propertyName)
                {
                    // Only a missing "insert" gives an empty array. The propertyName entry itself
                    // must exist.
                    var json = (JArray)jsonToken[propertyName]["insert"];
                    if (json == null)
                        return new JArray();
                    return (JArray)((JArray)json[0])[1];
                }

                /// <summary>
                /// Return the design.geometry definition object
                /// </summary>
                public static JObject GetDesignGeometry(this JObject insert)
                {
                    return (JObject)insert.LookupTypedProperty(DXTypes.Ids.GeometryComponent).jsonToken["geometry"];
                }

                /// <summary>
                /// Lookup the type property name of the design.geometry object
                /// </summary>
                public static string GetGeometryType(this JObject insert)
                {
                    // The geometry type is taken to be the name of the first property of the
                    // design.geometry object, so that object must list the type first.
                    return ((JProperty)insert.GetDesignGeometry().First).Name;
                }

                /// <summary>
                /// Return the geometry type name of the components.data.insert object from an Asset JSON
                /// </summary>
                public static string GetGeometryTypeFromAsset(this JObject asset)
                {
                    // components, data and insert must all be present on the asset.
                    return ((JObject)asset["components"]["data"]["insert"]).GetGeometryType();
                }

                /// <summary>
                /// Return true if JToken is null or JValue of string empty.
                /// </summary>
                public static bool IsNullOrEmpty(this JToken token)
                {
                    // Empty objects and arrays, empty strings and JSON null all count as empty.
                    // For example, {}, [], "" and null each return true.
                    return (token is null) || (token is JContainer && !token.HasValues) || token.ToString() == string.Empty || token.Type == JTokenType.Null;
                }
            }
        }
    }
}
