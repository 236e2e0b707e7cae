using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// Bounding box for a collection of 3D points. 
    /// <para> Can describe either an axis-aligned or a minimum oriented bounding box. </para>
    /// </summary>
    public class BoundingBox3d :  Base, IEquatable<BoundingBox3d>
    {
        /// <summary>
        /// Describes if upper left and lower right coordinates are relative to a normal coordinate 
        /// frame which is either axis aligned (over 3 dimenstions) or axis aligned (over 2 dimensions) 
        /// or a coordinate system parallel to a view (in a view aligned coordinate system)
        /// </summary>
        public enum BoundingBoxType
        {
            /// <summary> Axis-aligned bounding box. </summary>
            AxisAligned,
            /// <summary> Minimum oriented bounding box. </summary>
            MinimumOriented
        }

        // Bounding box can be (but does not have to be) an one of these types.
        private BoundingBoxType _boundingBoxType = BoundingBoxType.AxisAligned;

        // Upper and lower corners of bounding box.
        private Point3d _min = new Point3d();
        private Point3d _max = new Point3d();
        // If minimum oriented boudning box this stores the transform for it .
        private Matrix3d _rotationTransform = new Matrix3d();

        /// <summary>
        /// Both corners default to new Point3d(), and the type defaults to AxisAligned.
        /// </summary>
        public BoundingBox3d() { }

        public BoundingBox3d(Point3d min, Point3d max)
        {
            // Assigned through the setters, so a null corner becomes new Point3d().
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Lower coordinates of bounding box, these should not be thought of as relative to 
        /// any particular coordinate system, but simply as the 'lower left coordinates' 
        /// </summary>
        public Point3d Min
        {
            get { return _min; }
            set { _min = value ?? new Point3d(); }
        }

        /// <summary>
        /// Upper coordinates of bounding box, these should not be thought of as relative to 
        /// any particular coordinate system, but simply as the 'upper right' coordinates 
        /// </summary>
        public Point3d Max
        {
            get { return _max; }
            set { _max = value ?? new Point3d(); }
        }

        /// <summary>
        /// Rotation transform for the bounding box.
        /// </summary>
        public Matrix3d RotationTransform
        {
            get { return _rotationTransform; }
            // Null becomes a new Matrix3d, so RotationTransform is never null.
            set { _rotationTransform = value ?? new Matrix3d(); }
        }

        public BoundingBoxType Type { get => _boundingBoxType; set => _boundingBoxType = value; }

        public bool Equals(BoundingBox3d other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the corners take part. Type and RotationTransform are ignored by equality and
            // hashing, so an axis-aligned box and an oriented box with the same corners compare
            // equal.
            return (Min == other.Min) && (Max == other.Max);
        }

        public override bool Equals(object obj) => Equals(obj as BoundingBox3d);

        public override int GetHashCode() => Min.GetHashCode() ^ Max.GetHashCode();

        /// <summary>
        /// Checks only that each corner is valid. No ordering between Min and Max is required.
        /// </summary>
        public bool IsValid { get { return Min.IsValid && Max.IsValid; } }

        public static bool operator ==(BoundingBox3d left, BoundingBox3d right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(BoundingBox3d left, BoundingBox3d right) => !(left == right);
    }
}
