using System;
using System.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> A 4 by 4 transformation matrix, indexed [row, column]; a new matrix is the identity. </summary>
    public class Matrix3d : Base, IEquatable<Matrix3d>
    {
        private readonly double[,] _values = new double[4, 4];

        public Matrix3d()
        {
            for (var i = 0; i < 4; ++i)
                _values[i, i] = 1.0;
        }

        /// <summary> A new identity matrix. </summary>
        public static Matrix3d Identity => new Matrix3d();

        public double this[int row, int column]
        {
            get { return _values[row, column]; }
            set { _values[row, column] = value; }
        }

        /// <summary> True when no entry is NaN or infinite. </summary>
        public bool IsValid => _values.Cast<double>().All(double.IsFinite);

        public bool Equals(Matrix3d other)
        {
            if (other is null)
                return false;
            return _values.Cast<double>().SequenceEqual(other._values.Cast<double>());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Matrix3d);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var value in _values)
                hash.Add(value);
            return hash.ToHashCode();
        }

        public static bool operator ==(Matrix3d left, Matrix3d right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Matrix3d left, Matrix3d right)
        {
            return !(left == right);
        }
    }
}
