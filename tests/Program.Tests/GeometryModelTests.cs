/*
 * Checks the geometry primitives directly: factory construction followed by Validate, vector and
 * point arithmetic, fresh static defaults, and == and != against null.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Program.Tests;

public class GeometryModelTests
{
    [Fact]
    public void FactoryBuildsValidShapesAndRejectsInvalidOnes()
    {
        var arc = Factory.CreateArc(new Point3d(1, 2, 3), Vector3d.ZAxis, 2.0, Vector3d.XAxis, 0.0, Math.PI / 2);
        arc.Validate();
        // The third argument compares to 9 decimal places, which absorbs floating-point error in
        // the derived radius.
        Assert.Equal(2.0, arc.Radius(), 9);
        Assert.Equal(Math.PI / 2, arc.EndAngle(), 9);

        var matrix = Factory.CreateMatrix3d(new double[4, 4] { { 1, 0, 0, 5 }, { 0, 1, 0, 6 }, { 0, 0, 1, 7 }, { 0, 0, 0, 1 } });
        // The indexer is [row, column], so the translation 5, 6, 7 sits in the last column.
        Assert.Equal(5, matrix[0, 3]);
        Assert.NotEqual(Matrix3d.Identity, matrix);

        // A radius that is not orthogonal to the normal is rejected by the library's own exception.
        Assert.Throws<ValidateGeometryException>(() => Factory.CreateCircle(Point3d.Origin, Vector3d.ZAxis, new Vector3d(0, 0, 2)).Validate());
        // A zero direction vector is rejected, as is an empty Polyline below.
        Assert.Throws<ValidateGeometryException>(() => Factory.CreateLine(Point3d.Origin, new Vector3d()).Validate());
        Assert.Throws<ValidateGeometryException>(() => new Polyline().Validate());
    }

    [Fact]
    public void VectorMathAndNullSafeEquality()
    {
        // * between two vectors is the cross product: X × Y = Z.
        Assert.Equal(new Vector3d(0, 0, 1), Vector3d.XAxis * new Vector3d(0, 1, 0));
        // (1, 0, 1) plus Z scaled by 2 gives (1, 0, 3).
        Assert.Equal(new Point3d(1, 0, 3), new Point3d(1, 0, 1) + Vector3d.ZAxis * 2);
        Assert.True(new Vector3d(3, 4, 0).Unit.IsUnit);

        // Shared defaults are fresh instances, so changing one does not change the next.
        var axis = Vector3d.XAxis;
        // Only the local copy changes; XAxis still reads X = 1 afterwards.
        axis.X = 5;
        Assert.Equal(1, Vector3d.XAxis.X);

        Circle circle = null;
        // The overloaded == must handle a null left operand without throwing.
        Assert.True(circle == null);
        Assert.False(new Plane() == null);
        Assert.True(new Plane() != null);
    }
}
