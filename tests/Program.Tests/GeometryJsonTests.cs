/*
 * Round-trips geometry through the library's JSON writers and readers, and checks the library's
 * own exceptions for input it cannot write or read. ObjectFactory.DefaultJSONFormatSpec and
 * DXTypes.Schema are static switches. Each test that changes them resets them to ChangeSet and V1
 * in a finally block, so a failing assert cannot leave later tests on another format.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;
using IOC = Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
using IOD = Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design;
using IOG = Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
using Format = Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON.ObjectFactory.JSONFormatSpecification;

namespace Program.Tests;

// The format and the schema are global switches of the library, so every test here puts them back.
public class GeometryJsonTests
{
    /// <summary>
    /// Runs twice: once as ChangeSet with schema V1, once as APSJSON with schema V2.
    /// </summary>
    [Theory]
    [InlineData(Format.ChangeSet, SchemaVersion.V1)]
    [InlineData(Format.APSJSON, SchemaVersion.V2)]
    public void CurveSurfaceAndMatrixSurviveWriteThenRead(Format format, SchemaVersion schema)
    {
        ObjectFactory.DefaultJSONFormatSpec = format;
        DXTypes.Schema = schema;
        // The try starts only after both switches are set, so the finally always undoes exactly
        // what was changed.
        try
        {
            // The curve goes inside a geometry component, so the reader picks the wrapper from its type id.
            var arc = Factory.CreateArc(new Point3d(1, 2, 3), Vector3d.ZAxis, 2.0, Vector3d.XAxis, 0.0, Math.PI / 2);
            // The arc is written inside a GeometryComponent and parsed back through the
            // component's string constructor; equal Data shows that every arc value survived.
            var json = new IOC.GeometryComponent(new IOG.Circle { Data = arc }).ToString(true);
            Assert.Equal(arc, new IOC.GeometryComponent(json).Geometry.Data);

            var plane = Factory.CreatePlane(new Point3d(0, 0, 5), Vector3d.ZAxis, Vector3d.XAxis);
            // The plane is written on its own and read back through the Plane string constructor.
            Assert.Equal(plane, new IOG.Plane(new IOG.Plane { Data = plane }.ToString()).Data);

            var matrix = Factory.CreateMatrix3d(new double[4, 4] { { 1, 0, 0, 5 }, { 0, 1, 0, 6 }, { 0, 0, 1, 7 }, { 0, 0, 0, 1 } });
            // The matrix round-trips through a TransformationComponent's string form.
            Assert.Equal(matrix, new IOC.TransformationComponent(new IOC.TransformationComponent(matrix).ToString()).Matrix);
        }
        finally
        {
            // These values are the defaults that the other tests rely on.
            ObjectFactory.DefaultJSONFormatSpec = Format.ChangeSet;
            DXTypes.Schema = SchemaVersion.V1;
        }
    }

    [Fact]
    public void BinaryGeometryKeepsItsReference()
    {
        var brep = new Autodesk.GeometryUtilities.PrimitivesAPI.DX.BRep();
        brep.ReferenceComp.Id = "blob-1";
        brep.ReferenceComp.Revision = "r2";
        brep.ReferenceComp.Start = 10;
        brep.ReferenceComp.End = 99;
        // In the default ChangeSet format, a BRep written and read back keeps its reference
        // component: id, revision and the 10 to 99 range.
        Assert.Equal(brep.ReferenceComp, new IOD.BRep(new IOD.BRep { Data = brep }.ToString()).Data.ReferenceComp);

        // APS JSON carries the reference component; binary geometry itself has no APS form.
        ObjectFactory.DefaultJSONFormatSpec = Format.APSJSON;
        try
        {
            var json = new IOC.BinaryReferenceComponent { Data = brep.ReferenceComp }.ToString();
            Assert.Equal(brep.ReferenceComp, new IOC.BinaryReferenceComponent(json).Data);
            // Under APSJSON, writing the BRep itself must throw NotSupportedException, while its
            // reference component alone round-trips.
            Assert.Throws<NotSupportedException>(() => new IOD.BRep { Data = brep }.ToJSON());
        }
        finally
        {
            ObjectFactory.DefaultJSONFormatSpec = Format.ChangeSet;
        }
    }

    [Fact]
    public void UnknownTypeAndMissingDataGiveTheLibrarysExceptions()
    {
        // A typeid the library does not know gives JSONUnknownTypeException.
        Assert.Throws<JSONUnknownTypeException>(() => JObject.Parse("{\"typeid\":\"acme:widget-1.0.0\"}").BaseFromObjectTypeId());
        // A Plane with no Data cannot be written and gives JSONSerializeException.
        Assert.Throws<JSONSerializeException>(() => new IOG.Plane().ToJSON());
    }
}
