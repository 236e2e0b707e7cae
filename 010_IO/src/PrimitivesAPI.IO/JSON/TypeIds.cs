/*
 * Defines a catalog of JSON type identifiers as an abstract set of named properties with two
 * concrete versions. TypeIdsV1 and TypeIdsV2 return different identifier strings for the same
 * names. The strings differ mostly in the trailing version number and, for design and component
 * kinds, in the namespace before the colon. Code holding a TypeIds reference gets one set or the
 * other depending on which subclass it was given. Two static helpers build array type names and
 * choose the JSON key under which a type id is written; the key follows the factory's current
 * default format.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON
{
    /// <summary>
    /// Each abstract property names one kind of object or primitive, and subclasses supply its
    /// identifier string. Adding a kind therefore means declaring it here and overriding it in
    /// every concrete subclass, or that subclass will not compile.
    /// </summary>
    public abstract class TypeIds
    {
        /// <summary>
        /// The protected constructor leaves instantiation to subclasses.
        /// </summary>
        protected TypeIds() { }

        public abstract TypeId AdskPlatformChangeset { get; }
        public abstract TypeId BaseComponent { get; }
        public abstract TypeId BCurve { get; }
        public abstract TypeId BinaryReferenceComponent { get; }
        public abstract TypeId Bool { get; }
        public abstract TypeId BoundingBox3d { get; }
        public abstract TypeId BRep { get; }
        public abstract TypeId BSurface { get; }
        public abstract TypeId Circle { get; }
        public abstract TypeId CompositeCurve { get; }
        public abstract TypeId Curve { get; }
        public abstract TypeId CurveSet { get; }
        public abstract TypeId DesignPoint { get; }
        public abstract TypeId Ellipse { get; }
        /// <summary>
        /// Bool, Float64, String and Uint32 are bare primitive names with no namespace or version,
        /// and both subclasses return the same strings for them.
        /// </summary>
        public abstract TypeId Float64 { get; }
        public abstract TypeId FdxAccHost { get; }
        public abstract TypeId FdxExchangeContainer { get; }
        public abstract TypeId Geometry { get; }
        public abstract TypeId GeometryAsset { get; }
        public abstract TypeId GeometryComponent { get; }
        public abstract TypeId GeometryContainer { get; }
        public abstract TypeId GeometryData { get; }
        public abstract TypeId Line { get; }
        /// <summary>
        /// Although the property is named Matrix3d, both subclasses map it to a matrix44d
        /// identifier.
        /// </summary>
        public abstract TypeId Matrix3d { get; }
        public abstract TypeId Mesh { get; }
        public abstract TypeId ParamRange { get; }
        public abstract TypeId ParamRangeType { get; }
        public abstract TypeId Plane { get; }
        public abstract TypeId Point { get; } 
        public abstract TypeId Point2d { get; }
        public abstract TypeId Point3d { get; }
        public abstract TypeId Polyline { get; }
        public abstract TypeId String { get; }
        public abstract TypeId Surface { get; } 
        public abstract TypeId TransformationComponent { get; }
        public abstract TypeId Uint32 { get; }
        public abstract TypeId UnitCentimeters { get; }
        public abstract TypeId UnitComponent { get; }
        public abstract TypeId UnitRadians { get; }
        public abstract TypeId Vector2d { get; }
        public abstract TypeId Vector3d { get; }

        /// <summary>
        /// Wraps an element type name in a generic array name. For example, "Float64" becomes
        /// "array&lt;Float64&gt;"; the argument is not checked.
        /// </summary>
        public static string ArrayType(string typeStr)
        {
            return "array<" + typeStr + ">";
        }

        /// <summary>
        /// Reads ObjectFactory.DefaultJSONFormatSpec on every access, so the key tracks the current
        /// default rather than a value fixed once. It is "typeid" under the ChangeSet format and
        /// "$typeid" under any other.
        /// </summary>
        public static string TypeIdKey
        {
            get
            {
                if (ObjectFactory.DefaultJSONFormatSpec == ObjectFactory.JSONFormatSpecification.ChangeSet)
                {
                    return "typeid";
                }

                return "$typeid";
            }
        }
    }

    /// <summary>
    /// In the first identifier set, most namespaced ids end in -1.0.0. Geometry kinds sit under
    /// geometry, curve, surface and math namespaces, and components, assets and design geometry sit
    /// under a design namespace.
    /// </summary>
    public class TypeIdsV1 : TypeIds
    {
        /// <summary>
        /// Each property is expression-bodied and builds a new TypeId on every read, so two reads
        /// give separate instances. Whether those compare equal depends on how TypeId defines
        /// equality.
        /// </summary>
        public override TypeId AdskPlatformChangeset => new TypeId("autodesk.data:adskPlatformChangeset-1.0.0");
        public override TypeId BaseComponent => new TypeId("autodesk.design:components.base-1.0.0");
        public override TypeId BCurve => new TypeId("autodesk.geometry.curve:bcurve-1.0.0");
        public override TypeId BSurface => new TypeId("autodesk.geometry.surface:bsurface-1.0.0");
        public override TypeId BinaryReferenceComponent => new TypeId("autodesk.data:binary.reference.component-1.0.0");
        public override TypeId Bool => new TypeId("Bool");
        public override TypeId BoundingBox3d => new TypeId("autodesk.geometry:boundingbox3d-1.0.0");
        public override TypeId BRep => new TypeId("autodesk.design:geometry.brep-1.0.0");        
        public override TypeId Circle => new TypeId("autodesk.geometry.curve:circle-1.0.0");
        public override TypeId CompositeCurve => new TypeId("autodesk.geometry.curve:compositecurve-1.0.0");
        public override TypeId Curve => new TypeId("autodesk.geometry.curve:curve-1.0.0");
        public override TypeId CurveSet => new TypeId("autodesk.design:geometry.curveset-1.0.0");
        public override TypeId DesignPoint => new TypeId("autodesk.design:geometry.point-1.0.0"); 
        public override TypeId Ellipse => new TypeId("autodesk.geometry.curve:ellipse-1.0.0");
        public override TypeId FdxAccHost => new TypeId("autodesk.fdx:host.acc-1.0.0");
        public override TypeId FdxExchangeContainer => new TypeId("autodesk.fdx:space.exchangecontainer-1.0.0");
        public override TypeId Float64 => new TypeId("Float64");
        public override TypeId Geometry => new TypeId("autodesk.geometry:geometry-1.0.0");
        public override TypeId GeometryAsset => new TypeId("autodesk.design:assets.geometry-1.0.0");
        public override TypeId GeometryComponent => new TypeId("autodesk.design:components.geometry-1.0.0");
        public override TypeId GeometryContainer => new TypeId("autodesk.design:geometry.geometrycontainer-1.0.0");
        public override TypeId GeometryData => new TypeId("autodesk.design:geometry.geometryData-1.0.0");
        public override TypeId Line => new TypeId("autodesk.geometry.curve:line-1.0.0");
        public override TypeId Matrix3d => new TypeId("autodesk.math:matrix44d-1.0.0");
        public override TypeId Mesh => new TypeId("autodesk.design:geometry.tritonmesh-1.0.0");
        public override TypeId ParamRange => new TypeId("autodesk.geometry:paramrange-1.0.0");
        public override TypeId ParamRangeType => new TypeId("unused");
        public override TypeId Plane => new TypeId("autodesk.geometry.surface:plane-1.0.0");
        public override TypeId Point => new TypeId("autodesk.geometry:point-1.0.0");
        public override TypeId Point2d => new TypeId("autodesk.math:point2d-1.0.0");
        public override TypeId Point3d => new TypeId("autodesk.math:point3d-1.0.0");
        public override TypeId Polyline => new TypeId("autodesk.geometry.curve:polyline-1.0.0");
        public override TypeId String => new TypeId("String");
        public override TypeId Surface => new TypeId("autodesk.geometry.surface:surface-1.0.0");
        public override TypeId TransformationComponent => new TypeId("autodesk.design:components.transformation-1.0.0");
        public override TypeId Uint32 => new TypeId("Uint32");
        /// <summary>
        /// Centimeters is the only V1 id with a 1.0.1 suffix.
        /// </summary>
        public override TypeId UnitCentimeters => new TypeId("autodesk.unit.unit:centimeters-1.0.1");
        public override TypeId UnitComponent => new TypeId("autodesk.design:components.unit-1.0.0");
        public override TypeId UnitRadians => new TypeId("autodesk.unit.unit:radians-1.0.0");
        public override TypeId Vector2d => new TypeId("autodesk.math:vector2d-1.0.0");
        public override TypeId Vector3d => new TypeId("autodesk.math:vector3d-1.0.0");
    }

    /// <summary>
    /// In the second identifier set, geometry, curve, surface, math and unit ids move to -2.0.0.
    /// Kinds that V1 places in the design namespace move to a data exchange namespace, mostly at
    /// -1.0.0.
    /// </summary>
    public class TypeIdsV2 : TypeIds
    {
        /// <summary>
        /// The changeset id gains a binaryFormat segment as well as keeping its data namespace.
        /// </summary>
        public override TypeId AdskPlatformChangeset => new TypeId("autodesk.data:binaryFormat.adskPlatformChangeset-1.0.0");
        public override TypeId BaseComponent => new TypeId("autodesk.data:exchange.component.base-1.0.0");
        public override TypeId BCurve => new TypeId("autodesk.geometry.curve:bcurve-2.0.0");
        public override TypeId BSurface => new TypeId("autodesk.geometry.surface:bsurface-2.0.0");
        /// <summary>
        /// BinaryReferenceComponent and FdxExchangeContainer keep their V1 strings unchanged, as do
        /// the four primitive names.
        /// </summary>
        public override TypeId BinaryReferenceComponent => new TypeId("autodesk.data:binary.reference.component-1.0.0");
        public override TypeId Bool => new TypeId("Bool");
        public override TypeId BoundingBox3d => new TypeId("autodesk.geometry:boundingbox3d-2.0.0");
        public override TypeId BRep => new TypeId("autodesk.data:exchange.geometry.brep-1.0.0");
        public override TypeId Circle => new TypeId("autodesk.geometry.curve:circle-2.0.0");
        public override TypeId CompositeCurve => new TypeId("autodesk.geometry.curve:compositecurve-2.0.0");
        public override TypeId Curve => new TypeId("autodesk.geometry.curve:curve-2.0.0");
        /// <summary>
        /// Some names also change case between sets; for example, curveset becomes curveSet and
        /// tritonmesh becomes tritonMesh.
        /// </summary>
        public override TypeId CurveSet => new TypeId("autodesk.data:exchange.geometry.curveSet-1.0.0");
        public override TypeId DesignPoint => new TypeId("autodesk.data:exchange.geometry.point-1.0.0");
        public override TypeId Ellipse => new TypeId("autodesk.geometry.curve:ellipse-2.0.0");
        /// <summary>
        /// FdxAccHost moves to the data exchange namespace at 2.0.0, unlike the other exchange ids
        /// at 1.0.0.
        /// </summary>
        public override TypeId FdxAccHost => new TypeId("autodesk.data:exchange.host.acc-2.0.0");
        public override TypeId FdxExchangeContainer => new TypeId("autodesk.fdx:space.exchangecontainer-1.0.0");
        public override TypeId Float64 => new TypeId("Float64");
        public override TypeId Geometry => new TypeId("autodesk.geometry:geometry-2.0.0");
        public override TypeId GeometryAsset => new TypeId("autodesk.data:exchange.asset.geometry-1.0.0");
        public override TypeId GeometryComponent => new TypeId("autodesk.data:exchange.component.geometry-1.0.0");
        public override TypeId GeometryContainer => new TypeId("autodesk.data:exchange.geometry.geometryContainer-1.0.0");
        public override TypeId GeometryData => new TypeId("autodesk.data:exchange.geometry.geometryData-2.0.0");
        public override TypeId Line => new TypeId("autodesk.geometry.curve:line-2.0.0");
        public override TypeId Matrix3d => new TypeId("autodesk.math:matrix44d-2.0.0");
        public override TypeId Mesh => new TypeId("autodesk.data:exchange.geometry.tritonMesh-1.0.0");
        public override TypeId ParamRange => new TypeId("autodesk.geometry:paramrange-2.0.0");
        /// <summary>
        /// ParamRangeType stays at 1.0.0 here, while ParamRange moves to 2.0.0.
        /// </summary>
        public override TypeId ParamRangeType => new TypeId("autodesk.geometry:paramrange.type-1.0.0");
        public override TypeId Plane => new TypeId("autodesk.geometry.surface:plane-2.0.0");
        public override TypeId Point => new TypeId("autodesk.geometry:point-2.0.0");
        public override TypeId Point2d => new TypeId("autodesk.math:point2d-2.0.0");
        public override TypeId Point3d => new TypeId("autodesk.math:point3d-2.0.0");
        public override TypeId Polyline => new TypeId("autodesk.geometry.curve:polyline-2.0.0");
        public override TypeId String => new TypeId("String");
        public override TypeId Surface => new TypeId("autodesk.geometry.surface:surface-2.0.0");
        public override TypeId TransformationComponent => new TypeId("autodesk.data:exchange.component.transformation-1.0.0");
        public override TypeId Uint32 => new TypeId("Uint32");
        public override TypeId UnitCentimeters => new TypeId("autodesk.unit.unit:centimeters-2.0.0");
        public override TypeId UnitComponent => new TypeId("autodesk.data:exchange.component.unit-1.0.0");
        public override TypeId UnitRadians => new TypeId("autodesk.unit.unit:radians-2.0.0");
        public override TypeId Vector2d => new TypeId("autodesk.math:vector2d-2.0.0");
        public override TypeId Vector3d => new TypeId("autodesk.math:vector3d-2.0.0");
    }
}
