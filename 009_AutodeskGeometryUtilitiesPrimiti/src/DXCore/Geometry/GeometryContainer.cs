/*
 * Holds five typed lists of geometry (curves, points, surfaces, BReps and meshes) and gives the
 * container value semantics. Equality compares each list element by element in order, the hash
 * combines one hash per list, and validation runs the base check and then each item's own check.
 * The lists are never null, because every setter replaces a null with an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    public class GeometryContainer : BinaryGeometry, System.IEquatable<GeometryContainer>
    {
        private List<Curve> _curves = new List<Curve>();
        private List<Point> _points = new List<Point>();
        private List<Surface> _surfaces = new List<Surface>();
        private List<BRep> _breps = new List<BRep>();
        private List<Mesh> _meshes = new List<Mesh>();

        public GeometryContainer()
        {

        }

        public List<Curve> Curves
        {
            get { return _curves; }
            // Assigning null stores a fresh empty list, so Equals, GetHashCode and Validate can
            // iterate without null checks.
            set { _curves = value ?? new List<Curve>(); }
        }

        public List<Point> Points
        {
            get { return _points; }
            set { _points = value ?? new List<Point>(); }
        }

        public List<Surface> Surfaces
        {
            get { return _surfaces; }
            set { _surfaces = value ?? new List<Surface>(); }
        }

        public List<BRep> BReps
        {
            get { return _breps; }
            set { _breps = value ?? new List<BRep>(); }
        }

        public List<Mesh> Meshes
        {
            get { return _meshes; }
            set { _meshes = value ?? new List<Mesh>(); }
        }

        public bool Equals(GeometryContainer other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Order matters, so the same items in a different order make two containers unequal.
            // Items are compared with their own Equals, and the checks stop at the first list that
            // differs.
            return Curves.SequenceEqual(other.Curves) &&
                   Points.SequenceEqual(other.Points) &&
                   Surfaces.SequenceEqual(other.Surfaces) &&
                   BReps.SequenceEqual(other.BReps) &&
                   Meshes.SequenceEqual(other.Meshes);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a GeometryContainer becomes null through the as cast, so the
            // typed Equals returns false.
            return Equals(obj as GeometryContainer);
        }

        public override int GetHashCode()
        {
            // Combines one hash per list with XOR, covering the same five lists that Equals
            // compares.
            return Hashing.SequenceHash(Curves) ^
                   Hashing.SequenceHash(Points) ^
                   Hashing.SequenceHash(Surfaces) ^
                   Hashing.SequenceHash(BReps) ^
                   Hashing.SequenceHash(Meshes);
        }

        public static bool operator ==(GeometryContainer left, GeometryContainer right)
        {
            // A null left operand equals only a null right operand; otherwise the typed Equals
            // returns false for a null right.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(GeometryContainer left, GeometryContainer right)
        {
            return !(left == right);
        }

        public override void Validate()
        {
            // Runs the base-class check first, then validates every item in the order curves,
            // points, surfaces, BReps and meshes.
            base.Validate();

            foreach (var curve in Curves)
            {
                curve.Validate();
            }

            foreach (var point in Points)
            {
                point.Validate();
            }

            foreach (var surface in Surfaces)
            {
                surface.Validate();
            }

            foreach (var brep in BReps)
            {
                brep.Validate();
            }

            foreach (var mesh in Meshes)
            {
                mesh.Validate();
            }
        }
    }
}

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// What a style colours: BODY_COLOR a whole body or mesh, FACE_COLOR a single face or polygon. These names are
    /// also the strings the native engines read.
    /// </summary>
    public enum ColorSourceType
    {
        /// <summary>
        /// Default value. The color is per body which is the same as AcDbEntity::color.
        /// </summary>
        BODY_COLOR = 0,

        /// <summary>
        /// This value represented multi-color body. The color is per face.
        /// </summary>
        FACE_COLOR = 1,
    };
}
