/*
 * Converts a PrimitivesAPI.Vector3d to and from JSON. In the change-set layout x, y and z sit
 * under the current schema's Float64 full id, and in the APS layout they are written at the top
 * level. Both writers reject a null Data and add the vector's type id only when includeTypeId is
 * true. DXTypes.Ids is consulted on each call, so the active schema decides both the type id and
 * the Float64 key.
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
            /// Wraps a Math::Vector class within an IO context.
            /// </summary>
            public class Vector3d : Components.Base
            {
                public Vector3d() : base() { }
                public Vector3d(string json) : base() { Parse(json); }
                public Vector3d(string version, JToken jsonToken) : base() { Parse(version, jsonToken); }

                public PrimitivesAPI.Vector3d Data { get { return (PrimitivesAPI.Vector3d)base.Data; } set { base.Data = value; } }

                public override TypeId TypeId { get { return DXTypes.Ids.Vector3d; } }

                internal override void ParseChangeSetJSON(string version, JToken jsonToken)
                {
                    // The two accepted version constants read the same layout; anything else
                    // throws JSONVersionException, outside the try, so it is not reported as a
                    // parse error.
                    switch (version)
                    {
                        case Versions.Version_1_0_0:
                        case Versions.Version_2_0_0:
                            try
                            {
                                // The three casts all run before Data is assigned, so on a missing
                                // or non-numeric component Data keeps its old value. The error is
                                // rethrown as JSONParseException with the original kept as
                                // InnerException.
                                Data = new PrimitivesAPI.Vector3d()
                                {
                                    X = (double)jsonToken[DXTypes.Ids.Float64.FullId]["x"],
                                    Y = (double)jsonToken[DXTypes.Ids.Float64.FullId]["y"],
                                    Z = (double)jsonToken[DXTypes.Ids.Float64.FullId]["z"],
                                };
                            }
                            catch (Exception e)
                            {
                                throw new JSONParseException("Error parsing vector3d JSON.", e);
                            }
                            break;
                        default:
                            throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
                    }
                }

                internal override void ParseAPSJSON(JToken jsonToken)
                {
                    try
                    {
                        // Reads the flat APS layout, with components directly on the token.
                        Data = new PrimitivesAPI.Vector3d()
                        {
                            X = (double)jsonToken["x"],
                            Y = (double)jsonToken["y"],
                            Z = (double)jsonToken["z"],
                        };
                    }
                    catch (Exception e)
                    {
                        throw new JSONParseException("Error parsing vector3d JSON.", e);
                    }
                }

                internal override JObject ToChangeSetJSON(bool includeTypeId = false)
                {
                    if (Data == null)
                    {
                        // Writing with no data set throws rather than producing an empty or
                        // partial object.
                        throw new JSONSerializeException("Null data object on serialization.");
                    }
                    // Vector (0, 0, 1) becomes an object whose Float64-id key holds { x: 0, y: 0,
                    // z: 1 }, which ParseChangeSetJSON reads back.
                    return new JObject()
                    {
                        [DXTypes.Ids.Float64.FullId] = new JObject()
                        {
                            ["x"] = Data.X, 
                            ["y"] = Data.Y,
                            ["z"] = Data.Z,
                        }
                    }.ConditionallyType(TypeId, includeTypeId);
                }

                internal override JObject ToAPSJSON(bool includeTypeId = false)
                {
                    if (Data == null)
                    {
                        throw new JSONSerializeException("Null data object on serialization.");
                    }
                    // Flat x, y, z object, with the type id key appended only on request.
                    return new JObject()
                    {
                        ["x"] = Data.X,
                        ["y"] = Data.Y,
                        ["z"] = Data.Z,
                    }.ConditionallyType(TypeId, includeTypeId);
                }

                public override bool Equals(object obj)
                {
                    Vector3d other = obj as Vector3d;
                    if (other == null) return false;
                    // Compares the wrapped primitives with their == operator; a null or a
                    // non-Vector3d argument is never equal.
                    return Data == other.Data;
                }

                /// <summary>
                /// False when Data is null; otherwise the primitive's own validity decides.
                /// </summary>
                public bool IsValid { get { return (Data != null && Data.IsValid); } }
            }
        }
    }
}
