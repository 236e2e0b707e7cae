// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB): points, transforms, boxes and the geometry an element gives.
// Elements are boxes placed by a transform; moving and rotating elements changes that transform.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public XYZ Normalize()
        {
            var length = GetLength();
            return length == 0 ? this : this / length;
        }

        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;

        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
        public static XYZ operator /(XYZ a, double f) => new XYZ(a.X / f, a.Y / f, a.Z / f);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>A rigid transform: origin plus three basis vectors.</summary>
    public class Transform
    {
        public Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public double Scale => BasisX.GetLength();
        /// <summary>
        /// This stub checks only that BasisX is perpendicular to BasisY and BasisY to BasisZ. A
        /// transform whose X and Z bases are not perpendicular, or whose bases differ in length,
        /// still counts as conformal here. Revit's conformal test requires all three bases to be
        /// mutually perpendicular and of equal length.
        /// </summary>
        public bool IsConformal => Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9;
        public bool IsTranslation => Near(BasisX, XYZ.BasisX) && Near(BasisY, XYZ.BasisY) && Near(BasisZ, XYZ.BasisZ);
        public bool IsIdentity => IsTranslation && Near(Origin, XYZ.Zero);

        public Transform Inverse
        {
            get
            {
                // Rotation part is orthonormal: its inverse is its transpose.
                var x = new XYZ(BasisX.X, BasisY.X, BasisZ.X);
                var y = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y);
                var z = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z);
                var inverse = new Transform(XYZ.Zero, x, y, z);
                inverse.Origin = inverse.OfVector(Origin) * -1;
                return inverse;
            }
        }

        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

        /// <summary>This transform applied after <paramref name="right"/>.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        /// <summary>Rotation by <paramref name="angle"/> about the axis through <paramref name="point"/> (Rodrigues).</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            var k = axis.Normalize();
            XYZ Rotate(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var rotation = new Transform(XYZ.Zero, Rotate(XYZ.BasisX), Rotate(XYZ.BasisY), Rotate(XYZ.BasisZ));
            rotation.Origin = point - rotation.OfVector(point);
            return rotation;
        }

        private static bool Near(XYZ a, XYZ b) => (a - b).GetLength() < 1e-9;
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }

        /// <summary>The axis-aligned box around the points, or null when there are none.</summary>
        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> points)
        {
            var all = points.ToList();
            return all.Count == 0
                ? null
                : new BoundingBoxXYZ
                {
                    Min = new XYZ(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z)),
                    Max = new XYZ(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z)),
                };
        }
    }

    public class Outline
    {
        public Outline(XYZ min, XYZ max)
        {
            MinimumPoint = min;
            MaximumPoint = max;
        }

        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }

        internal bool Intersects(BoundingBoxXYZ box) =>
            box != null && box.Min.X <= MaximumPoint.X && box.Max.X >= MinimumPoint.X && box.Min.Y <= MaximumPoint.Y &&
            box.Max.Y >= MinimumPoint.Y && box.Min.Z <= MaximumPoint.Z && box.Max.Z >= MinimumPoint.Z;
    }

    public enum Visibility
    {
        Invisible,
        Visible,
    }

    public enum ViewDetailLevel
    {
        Undefined,
        Coarse,
        Medium,
        Fine,
    }

    public class Options
    {
        public View View { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
        public bool IncludeNonVisibleObjects { get; set; }
    }

    public abstract class GeometryObject
    {
        public Visibility Visibility { get; internal set; } = Visibility.Visible;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        internal GeometryElement(List<GeometryObject> objects) { _objects = objects; }
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly Solid _symbol;

        internal GeometryInstance(Transform transform, Solid symbol)
        {
            Transform = transform;
            _symbol = symbol;
        }

        public Transform Transform { get; }

        public GeometryElement GetSymbolGeometry() => new GeometryElement(new List<GeometryObject> { _symbol });

        /// <summary>
        /// The stub transforms only the two corners of the symbol box and returns the axis-aligned
        /// box around them. A rotated instance therefore gets a larger unrotated box, not a rotated
        /// solid. Revit returns the symbol's actual geometry moved by the instance transform.
        /// </summary>
        public GeometryElement GetInstanceGeometry()
        {
            var box = BoundingBoxXYZ.Around(new[] { Transform.OfPoint(_symbol.Min), Transform.OfPoint(_symbol.Max) });
            return new GeometryElement(new List<GeometryObject> { new Solid(box.Min, box.Max) });
        }
    }

    /// <summary>A box-shaped solid.</summary>
    public class Solid : GeometryObject
    {
        internal Solid(XYZ min, XYZ max)
        {
            Min = min;
            Max = max;
        }

        internal XYZ Min { get; }
        internal XYZ Max { get; }
        public double Volume => Math.Abs((Max.X - Min.X) * (Max.Y - Min.Y) * (Max.Z - Min.Z));
    }

    public class Mesh : GeometryObject
    {
        public int NumTriangles { get; internal set; }
    }

    public class PolyLine : GeometryObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ _start, _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        public XYZ Direction => (_end - _start).Normalize();

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // This stub rejects only endpoints closer than 1e-9. Revit rejects any line shorter
            // than the application's short-curve tolerance, which is far larger.
            if ((end - start).GetLength() < 1e-9)
            {
                throw new Exceptions.ArgumentsInconsistentException("The points of a line are too close.");
            }

            return new Line(start, end);
        }

        /// <summary>
        /// Any index other than 0 gives the end point here, so 5 or -1 returns the end point. Revit
        /// throws for any index other than 0 or 1.
        /// </summary>
        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class Material : Element
    {
        internal Material(Document document) : base(document) { }
        public Color Color { get; set; } = new Color(128, 128, 128);
        public int Transparency { get; set; }
    }

    /// <summary>Moves and rotates elements by changing their placement.</summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            MoveElements(document, new List<ElementId> { elementId }, translation);

        public static void MoveElements(Document document, ICollection<ElementId> elementIds, XYZ translation) =>
            Apply(document, elementIds, Transform.CreateTranslation(translation));

        public static void RotateElements(Document document, ICollection<ElementId> elementIds, Line axis, double angle) =>
            Apply(document, elementIds, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.GetEndPoint(0)));

        private static void Apply(Document document, ICollection<ElementId> elementIds, Transform transform)
        {
            document.AssertModifiable();
            foreach (var id in elementIds)
            {
                var element = document.GetElement(id) ?? throw new Exceptions.ArgumentException($"Element {id} is not in the document.");
                var targets = element is Group g ? g.GetMemberIds().Select(document.GetElement).Append(element) : new[] { element };
                foreach (var target in targets.Where(t => t != null))
                {
                    target.Placement = transform.Multiply(target.Placement);
                }
            }
        }
    }
}
