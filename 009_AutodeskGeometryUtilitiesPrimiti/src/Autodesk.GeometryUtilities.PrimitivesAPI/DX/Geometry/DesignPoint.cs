using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    /// <summary>
    /// A DesignPoint.
    /// </summary>
    public class DesignPoint : DXEntity, IEquatable<DesignPoint>
    {
        private Point _geometry = new Point();

        public DesignPoint() { }

        /// <summary>
        /// Constructs a DesignPoint.
        /// <para>  <paramref name="x"/> : x</para>
        /// <para>  <paramref name="y"/> : y</para>
        /// <para>  <paramref name="z"/> : z</para>
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        public DesignPoint(double x, double y, double z)
        {
            Geometry = new Point(x, y, z);
        }

        /// <summary>
        /// Constructs a DesignPoint.
        /// <para>  <paramref name="position"/> : position</para>
        /// </summary>
        /// <param name="position">position</param>
        public DesignPoint(Point3d position)
        {
            Geometry = new Point(position);
        }
        /// <summary>
        /// 3D point geometry.
        /// </summary>
        public Point Geometry
        {
            get { return _geometry; }
            set { _geometry = value ?? new Point(); }
        }

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified <see cref="DesignPoint"/> is equal to the current <see cref="DesignPoint"/>.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other <see cref="DesignPoint"/> to compare with the current <see cref="DesignPoint"/>.</param>
        public bool Equals(DesignPoint other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return base.Equals(other) && Geometry.Equals(other.Geometry);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current <see cref="DesignPoint"/>.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to compare with the current <see cref="DesignPoint"/>.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as DesignPoint);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="DesignPoint"/>.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Geometry.GetHashCode();
        }

        /// <summary>
        /// Determines if the 2 specified <see cref="DesignPoint"/> objects are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left <see cref="DesignPoint"/>.</param>
        /// <param name="right">Right <see cref="DesignPoint"/>.</param>
        public static bool operator ==(DesignPoint left, DesignPoint right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified <see cref="DesignPoint"/> objects are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left <see cref="DesignPoint"/>.</param>
        /// <param name="right">Right <see cref="DesignPoint"/>.</param>
        public static bool operator != (DesignPoint left, DesignPoint right)
        {
            return !(left == right);
        }

        #endregion
        public override void Validate()
        {
            base.Validate();
            Geometry.Validate();
        }
    }
}
