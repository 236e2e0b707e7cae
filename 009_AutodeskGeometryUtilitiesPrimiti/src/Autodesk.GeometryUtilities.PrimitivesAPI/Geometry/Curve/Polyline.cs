using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary>
    /// A polyline.
    /// </summary>
    public class Polyline : Curve, IEquatable<Polyline>
    {
        /// <summary>
        /// Is this Polyline closed?
        /// </summary>
        public bool Closed { get; set; } = true;

        /// <summary>
        /// Never null: the setter replaces null with an empty list.
        /// </summary>
        private List<Point3d> _points = new List<Point3d>();
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Polyline() { }
        /// <summary>
        /// Gets or sets the points of the polyline.
        /// </summary>
        /// <value>Points of the polyline.</value>
        public List<Point3d> Points
        {
            // Returns the stored list itself, so a caller that adds to it changes this polyline.
            get { return _points; }
            // Assigning null gives an empty list, so Points can always be enumerated and counted.
            set { _points = value ?? new List<Point3d>();  }
        }

        #region IEquatable, == and !=

        /// <summary>
        /// Determines if the specified polyline is equal to the current polyline.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="other">Other polyline to comparae with the current polyline.</param>
        public bool Equals(Polyline other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Closed must match, and point order matters. SequenceEqual compares element by
            // element, so the same points in reverse order are not equal.
            return base.Equals(other) &&
                Closed == other.Closed &&
                Points.SequenceEqual(other.Points);
        }

        /// <summary>
        /// Determines if the specified object is equal to the current polyline.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="obj">Object to comparae with the current polyline.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as Polyline);
        }

        /// <summary>
        /// Serves as a hash function for a polyline.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and
        /// data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Uses the same fields as Equals: base, Closed and the point sequence.
            return base.GetHashCode() ^
                Closed.GetHashCode() ^
                Hashing.SequenceHash(Points);
        }

        /// <summary>
        /// Determines if the 2 specified polylines are equal.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left Polyline.</param>
        /// <param name="right">Right Polyline.</param>
        public static bool operator ==(Polyline left, Polyline right)
        {
            // The `is null` test does not re-enter this operator. Two nulls are equal.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines if the 2 specified polylines are different.
        /// </summary>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <param name="left">Left Polyline.</param>
        /// <param name="right">Right Polyline.</param>
        public static bool operator !=(Polyline left, Polyline right)
        {
            return !(left == right);
        }

        #endregion

        /// <summary>
        /// Validates the object.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            // An empty polyline is rejected before any indexing, which keeps Points[0] below in
            // range.
            if (Points.Count == 0)
                throw new ValidateGeometryException("Polyline has no points.");
            // Every point is checked for bad data before the duplicate tests compare them.
            foreach (Point3d point in Points)
            {
                if (!point.IsValid)
                    throw new ValidateGeometryException("Control point value contains bad data.");
            }
            // The loop stops at Count - 1 so Points[j + 1] stays in range. A single-point polyline
            // skips it.
            for (int j = 0; j < Points.Count - 1; j++)
            {
                // Only adjacent duplicates are rejected. A, B, A passes this loop.
                if (Points[j].Equals(Points[j + 1]))
                    throw new ValidateGeometryException("Polyline point is equal to previous point in sequence");
            }
            // An open polyline may repeat its first point at the end. A closed one may not. A
            // single-point polyline with Closed left at its default of true fails here, since its
            // first and last points are the same element.
            if (Closed && Points[0].Equals(Points[Points.Count - 1]))
                throw new ValidateGeometryException("Closed Polyline can not have first and last point equal");
        }
    }
}
