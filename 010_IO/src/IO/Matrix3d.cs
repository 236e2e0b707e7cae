/*
 * Converts a 4×4 PrimitivesAPI.Matrix3d to and from two JSON shapes. The change-set form holds the
 * 16 values in a typed Float64 array wrapped as elements.insert[0][1], and the APS form uses a
 * bare elements array. Both readers and MatrixToJArray use the same row-major order, so index i is
 * row i/4 and column i%4. Type ids come from DXTypes.Ids, so they follow the schema selected at
 * call time.
 */
using System;
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
using PrimitivesAPI = Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    namespace IO
    {
        namespace Math
        {
            /// <summary>
            /// Wraps a Math::Matrix class within an IO context.
            /// </summary>
            public class Matrix3d : Components.Base
            {
                public Matrix3d() : base() { }
                public Matrix3d(string json) : base() { Parse(json); }
                public Matrix3d(string version, JToken jsonToken) : base() { Parse(version, jsonToken); }

                /// <summary>
                /// Typed view over the untyped base Data; the getter casts, so a base value of
                /// another type would fail here with InvalidCastException.
                /// </summary>
                public PrimitivesAPI.Matrix3d Data { get { return (PrimitivesAPI.Matrix3d)base.Data; } set { base.Data = value; } }

                public override TypeId TypeId { get { return DXTypes.Ids.Matrix3d; } }
                
                internal override void ParseChangeSetJSON(string version, JToken jsonToken)
                {
                    // Both accepted version constants read the same layout; any other value throws
                    // JSONVersionException before the try, so it is not wrapped as a parse error.
                    switch (version)
                    {
                        case Versions.Version_1_0_0:
                        case Versions.Version_2_0_0:
                            try
                            {
                                // Data is replaced before any element is read, so a failure part
                                // way through leaves a partly filled matrix in Data.
                                Data = new PrimitivesAPI.Matrix3d();
                                var array = jsonToken.FromArrayObject("elements", DXTypes.Ids.Float64);
                                for (int i = 0; i < array.Count; ++i)
                                {
                                    // Row-major fill: i = 6 gives row 1, column 2, and i = 15
                                    // gives row 3, column 3.
                                    Data[i / 4, i % 4] = (double)array[i];
                                }
                            }
                            catch (Exception e)
                            {
                                throw new JSONParseException("Error parsing matrix44 JSON.", e);
                            }
                            break;
                        default:
                            throw new JSONVersionException("Unknown version parsing \"" + GetType().Name + "\" JSON.");
                    }
                }

                internal override void ParseAPSJSON(JToken jsonToken)
                {
                    try
                    {
                        Data = new PrimitivesAPI.Matrix3d();
                        // Expects elements directly on the token, with no typed array name and no
                        // insert wrapper.
                        var array = (JArray)jsonToken["elements"];
                        for (int i = 0; i < array.Count; ++i)
                        {
                            Data[i / 4, i % 4] = (double)array[i];
                        }
                    }
                    catch (Exception e)
                    {
                        throw new JSONParseException("Error parsing matrix44 JSON.", e);
                    }
                }

                internal override JObject ToChangeSetJSON(bool includeTypeId = false)
                {
                    if (Data == null)
                    {
                        throw new JSONSerializeException("Null data object on serialization.");
                    }
                    // Produces an object whose Float64 array-id key holds { elements: { insert:
                    // [[0, values]] } }, the layout FromArrayObject reads back, plus the type id
                    // key when includeTypeId is set.
                    return MatrixToJArray().ToArrayObject("elements", DXTypes.Ids.Float64).ConditionallyType(TypeId, includeTypeId);
                }

                internal override JObject ToAPSJSON(bool includeTypeId = false)
                {
                    if (Data == null)
                    {
                        throw new JSONSerializeException("Null data object on serialization.");
                    }
                    var array = MatrixToJArray();
                    return new JObject { ["elements"] = array }.ConditionallyType(TypeId, includeTypeId);
                }

                private JArray MatrixToJArray()
                {
                    var array = new JArray();
                    // Outer loop over rows and inner loop over columns, matching the i / 4, i % 4
                    // indexing used when parsing, so writing and then reading keeps each element
                    // in place.
                    for (int x = 0; x < 4; ++x)
                    {
                        for (int y = 0; y < 4; ++y)
                        {
                            array.Add(Data[x, y]);
                        }
                    }
                    return array;
                }

                public override bool Equals(object obj)
                {
                    Matrix3d other = obj as Matrix3d;
                    if (other == null) return false;
                    // Equal only when both are Matrix3d wrappers and their Data compare equal
                    // under the primitive type's == operator.
                    return Data == other.Data;
                }

                public bool IsValid { get { return (Data != null && Data.IsValid); } }
            }
        }
    }
}
