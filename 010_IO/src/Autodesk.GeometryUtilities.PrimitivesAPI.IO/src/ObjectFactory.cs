using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON
{
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using RDK = Autodesk.GeometryUtilities.PrimitivesAPI;

    /// <summary>
    /// This class provides helpful methods for creating objects from concrete
    /// types and Json objects.
    /// </summary>
    public static partial class ObjectFactory
    {
        // The json converter will always default to changeset.
        // If you are using a different converter (e.g. aps), update this enum manually
        public enum JSONFormatSpecification
        {
            ChangeSet = 1,
            APSJSON = 2
        }

        /// <summary>
        /// This always defaults to ChangeSet.  If you are using a different converter
        /// (e.g. Aps) - set...
        /// </summary>
        public static ObjectFactory.JSONFormatSpecification DefaultJSONFormatSpec { get; set; } = ObjectFactory.JSONFormatSpecification.ChangeSet;

        static Dictionary<TypeId, Func<string, JObject, Base>> typeIdMap;

        static ObjectFactory()
        {
            InitMap();
        }

        /// <summary>
        /// Initialises the map used to convert between the .NET Standard DX classes and the 
        /// serialisable objects from the IO namespace.
        /// </summary>
        public static void InitMap()
        {
            typeIdMap = new Dictionary<TypeId, Func<string, JObject, Base>>
            {
                [DXTypes.Ids.BaseComponent] = (version, jsonObj) => new BaseComponent(version, jsonObj),
                [DXTypes.Ids.BCurve] = (version, jsonObj) => new BCurve(version, jsonObj),
                [DXTypes.Ids.BinaryReferenceComponent] = (version, jsonObj) => new BinaryReferenceComponent(version, jsonObj),
                [DXTypes.Ids.BoundingBox3d] = (version, jsonObj) => new BoundingBox3d(version, jsonObj),
                [DXTypes.Ids.BRep] = (version, jsonObj) => new BRep(version, jsonObj),
                [DXTypes.Ids.BSurface] = (version, jsonObj) => new BSurface(version, jsonObj),
                [DXTypes.Ids.Circle] = (version, jsonObj) => new Circle(version, jsonObj),
                [DXTypes.Ids.CompositeCurve] = (version, jsonObj) => new CompositeCurve(version, jsonObj),
                [DXTypes.Ids.CurveSet] = (version, jsonObj) => new GeometryContainer(version, jsonObj),
                [DXTypes.Ids.DesignPoint] = (version, jsonObj) => new DesignPoint(version, jsonObj),
                [DXTypes.Ids.Ellipse] = (version, jsonObj) => new Ellipse(version, jsonObj),
                [DXTypes.Ids.GeometryComponent] = (version, jsonObj) => new GeometryComponent(version, jsonObj),
                [DXTypes.Ids.GeometryContainer] = (version, jsonObj) => new GeometryContainer(version, jsonObj),
                [DXTypes.Ids.GeometryData] = (version, jsonObj) => new GeometryData(version, jsonObj),
                [DXTypes.Ids.Line] = (version, jsonObj) => new Line(version, jsonObj),
                [DXTypes.Ids.Matrix3d] = (version, jsonObj) => new Matrix3d(version, jsonObj),
                [DXTypes.Ids.Mesh] = (version, jsonObj) => new Mesh(version, jsonObj),
                [DXTypes.Ids.ParamRange] = (version, jsonObj) => new ParamRange(version, jsonObj),
                [DXTypes.Ids.Plane] = (version, jsonObj) => new Plane(version, jsonObj),
                [DXTypes.Ids.Point] = (version, jsonObj) => new Point(version, jsonObj),
                [DXTypes.Ids.Point2d] = (version, jsonObj) => new Point2d(version, jsonObj),
                [DXTypes.Ids.Point3d] = (version, jsonObj) => new Point3d(version, jsonObj),
                [DXTypes.Ids.Polyline] = (version, jsonObj) => new Polyline(version, jsonObj),
                [DXTypes.Ids.TransformationComponent] = (version, jsonObj) => new TransformationComponent(version, jsonObj),
                [DXTypes.Ids.UnitComponent] = (version, jsonObj) => new UnitComponent(version, jsonObj),
                [DXTypes.Ids.Vector2d] = (version, jsonObj) => new Vector2d(version, jsonObj),
                [DXTypes.Ids.Vector3d] = (version, jsonObj) => new Vector3d(version, jsonObj),
            };
        }

        /// <summary>
        /// Create a .NET Standard 'Base' object instance from a JSON object.
        /// </summary>
        public static Base BaseFromTypeId(this JObject jsonObj, TypeId typeId)
        {
            if (!typeIdMap.ContainsKey(typeId))
                throw new JSONUnknownTypeException($"Unknown type: \"{typeId}\"");

            return typeIdMap[typeId].Invoke(typeId.Version, jsonObj);
        }

        public static Base BaseFromObjectTypeId(this JToken jsonToken)
        {
            var jsonObj = (JObject)jsonToken;

            // Throw a JSON Parse exception if the input token does not contain the required properties
            if (!jsonObj.ContainsKey(TypeIds.TypeIdKey))
                throw new JSONParseException("Object does not contain a \"typeid\" property");

            return BaseFromTypeId(jsonObj, new TypeId((string)jsonObj[TypeIds.TypeIdKey]));
        }

        /// <summary>
        /// Forwards the call to 'BaseFromObjectTypeId' and then tries to cast the
        /// result to the generic Type parameter.
        /// </summary>
        /// <typeparam name="T"> The return type.  Must be an IO.Base type</typeparam>
        /// <param name="jsonToken">The input json token.</param>
        /// <returns> The IO Base object</returns>
        /// <exception cref="JSONParseException">
        /// Thrown when the jsonToken input is not valid 
        /// </exception>
        public static T FromObjectTypeId<T>(this JToken jsonToken) where T : Base
        {
            var baseObject = BaseFromObjectTypeId(jsonToken);
            if (baseObject is not T)
            {
                // Throw an exception if the object is the wrong type
                throw new JSONParseException("Object is not a \"" + typeof(T).Name + "\"");
            }
            return (baseObject as T);
        }

        public static Geometry ParseGeometry(this JToken jsonToken)
        {
            var jProperty = (JProperty)((JObject)jsonToken).First;
            var typeIdStr = jProperty.Name;
            return FromTypeId<Geometry>((JObject)jProperty.Value, new TypeId(typeIdStr));
        }

        /// <summary>
        /// ToIOObject()
        /// Creates an IO object from an RDK object.  Used by the RDK Json converter.
        /// </summary>
        /// <param name="data">Input RDK data.</param>
        /// <returns>IO.Base</returns>
        public static Base ToIOObject(this RDK.Base data)
        {
            switch (data)
            {
                case RDK.BCurve o: return new BCurve { Data = o };
                case RDK.DX.BinaryReferenceComponent o: return new BinaryReferenceComponent { Data = o };
                case RDK.BoundingBox3d o: return new BoundingBox3d { Data = o };
                case RDK.DX.BRep o: return new BRep { Data = o };
                case RDK.BSurface o: return new BSurface { Data = o };
                case RDK.Circle o: return new Circle { Data = o };
                case RDK.CompositeCurve o: return new CompositeCurve { Data = o };
                case RDK.Ellipse o: return new Ellipse { Data = o };
                case RDK.DX.DesignPoint o: return new DesignPoint { Data = o };
                case RDK.DX.GeometryContainer o: return new GeometryContainer { Data = o };
                case RDK.Line o: return new Line { Data = o };
                case RDK.Matrix3d o: return new Matrix3d { Data = o };
                case RDK.DX.Mesh o: return new Mesh { Data = o };
                case RDK.ParamRange o: return new ParamRange { Data = o };
                case RDK.Plane o: return new Plane { Data = o };
                case RDK.Point o: return new Point { Data = o };
                case RDK.Point3d o: return new Point3d { Data = o };
                case RDK.Polyline o: return new Polyline { Data = o };
                case RDK.Vector3d o: return new Vector3d { Data = o };
            }
            return null;
        }
    }
}
