/*
 * Converts a PrimitivesAPI.Point2d to and from JSON. The change-set form nests x and y under the
 * current schema's Float64 full id, and the APS form puts x and y at the top level. Each writer
 * can also stamp the point's own type id through ConditionallyType. Ids are read from DXTypes.Ids
 * on every call, so changing DXTypes.Schema changes the keys that are both read and written.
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
            /// Wraps a Math::Point class within an IO context.
            /// </summary>
            public class Point2d : Components.Base
            {
                public Point2d() : base() { }
                public Point2d(string json) : base() { Parse(json); }
                public Point2d(string version, JToken jsonToken) : base() { Parse(version, jsonToken); }

                public PrimitivesAPI.Point2d Data { get { return (PrimitivesAPI.Point2d)base.Data; } set { base.Data = value; } }

                public override TypeId TypeId { get { return DXTypes.Ids.Point2d; } }

                internal override void ParseChangeSetJSON(string version, JToken jsonToken)
                {
                    // Versions other than the two accepted constants throw JSONVersionException,
                    // naming the runtime class through GetType().Name.
                    switch (version)
                    {
                        case Versions.Version_1_0_0:
                        case Versions.Version_2_0_0:
                            try
                            {
                                // The object initializer finishes before Data is assigned. A
                                // missing or non-numeric coordinate therefore throws first, and
                                // Data keeps its previous value. The failure is rethrown as
                                // JSONParseException with the cause inside.
                                Data = new PrimitivesAPI.Point2d()
                                {
                                    X = (double)jsonToken[DXTypes.Ids.Float64.FullId]["x"],
                                    Y = (double)jsonToken[DXTypes.Ids.Float64.FullId]["y"],
                                };
                            }
                            catch (Exception e)
                            {
                                throw new JSONParseException("Error parsing point2d JSON.", e);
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
                        // Reads x and y directly from the token, with no Float64 wrapper.
                        Data = new PrimitivesAPI.Point2d()
                        {
                            X = (double)jsonToken["x"],
                            Y = (double)jsonToken["y"],
                        };
                    }
                    catch (Exception e)
                    {
                        throw new JSONParseException("Error parsing point2d JSON.", e);
                    }
                }

                internal override JObject ToChangeSetJSON(bool includeTypeId = false)
                {
                    if (Data == null)
                    {
                        // Serializing with no data fails here instead of writing an empty object.
                        throw new JSONSerializeException("Null data object on serialization.");
                    }
                    // For x = 1, y = 2 this gives an object whose single Float64-id key holds { x:
                    // 1, y: 2 }, the nesting ParseChangeSetJSON reads.
                    return new JObject()
                    {
                        [DXTypes.Ids.Float64.FullId] = new JObject()
                        {
                            ["x"] = Data.X,
                            ["y"] = Data.Y
                        }
                    }.ConditionallyType(TypeId, includeTypeId);
                }

                internal override JObject ToAPSJSON(bool includeTypeId = false)
                {
                    if (Data == null)
                    {
                        throw new JSONSerializeException("Null data object on serialization.");
                    }
                    return new JObject()
                    {
                        ["x"] = Data.X,
                        ["y"] = Data.Y
                    }.ConditionallyType(TypeId, includeTypeId);
                }

                /// <summary>
                /// Two wrappers are equal when their Data values compare equal with the primitive
                /// type's == operator; anything that is not a Point2d, including null, is unequal.
                /// </summary>
                public override bool Equals(object obj)
                {
                    Point2d other = obj as Point2d;
                    if (other == null) return false;
                    return Data == other.Data;
                }

                /// <summary>
                /// False when no data is set; otherwise defers to the primitive's own IsValid.
                /// </summary>
                public bool IsValid { get { return (Data != null && Data.IsValid); } }
            }
        }
    }
}
