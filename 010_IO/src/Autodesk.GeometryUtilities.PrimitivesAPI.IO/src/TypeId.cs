namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON
{
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
    using System;

    /// <summary>
    /// A lightweight Id type used to represent the 'typeid' property in IO Json.
    /// </summary>
    public class TypeId : IEquatable<TypeId>, IComparable, IComparable<TypeId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeId"/> class.
        /// </summary>
        /// <param name="typeId">
        /// The type ID. If it is in the old format - the version will be extracted
        /// otherwise, it will be extracted from the newer format.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the parameter is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Thrown if the version cannot be extracted.
        /// </exception>
        public TypeId(string typeId)
        {
            if (string.IsNullOrWhiteSpace(typeId))
            {
                throw new ArgumentNullException(nameof(typeId));
            }

            if (typeId.StartsWith("array<"))
            {
                int braceStart = typeId.IndexOf('<');
                int braceEnd = typeId.IndexOf('>');

                if (braceStart == -1 || braceEnd == -1)
                {
                    throw new ArgumentException("Badly formed array type string.");
                }

                typeId = typeId.Substring(braceStart + 1, braceEnd - braceStart - 1);
            }

            // The '-' token should only appear once in the typespec.
            var tokens = typeId.Split('-');

            this.Type = tokens.Length == 2 ? tokens[0] : typeId;
            this.Version = tokens.Length == 2 ? tokens[1] : string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeId"/> class.
        /// </summary>
        /// <param name="typeSpec"> The parsed type. </param>
        /// <param name="version"> The version of the type, if any. </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the 'typeSpec' is not valid.
        /// </exception>
        public TypeId(string typeSpec, string version)
        {
            if (string.IsNullOrWhiteSpace(typeSpec))
            {
                throw new ArgumentNullException(nameof(typeSpec));
            }

            this.Type = typeSpec;
            this.Version = string.IsNullOrWhiteSpace(version) ? string.Empty : version;
        }

        /// <summary>
        /// Gets the underlying parsed type.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Gets the version, if any.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Converts the object to a string.
        /// </summary>
        /// <returns>The object represented as a string.</returns>
        public override string ToString()
        {
            return this.Type;
        }

        /// <inheritdoc />
        public bool Equals(TypeId other)
        {
            if (other is null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Type == other.Type;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as TypeId);
        }

        /// <inheritdoc />
        public int CompareTo(TypeId other)
        {
            if (other is null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (object.ReferenceEquals(this, other))
            {
                return 0;
            }

            return this.Type.CompareTo(other.Type);
        }

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as TypeId);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }

        /// <summary>
        /// Gets the full type id in the format 'Geometry.Point2d-1.0.0'
        /// </summary>
        public string FullId => string.IsNullOrEmpty(this.Version) ? this.Type ?? "" : $"{this.Type}-{this.Version}";

        /// <summary>
        /// Gets The id formatted as an array of id's.
        /// </summary>
        public string FullArrayId => $"array<{this.FullId}>";

        /// <inheritdoc />
        public static bool operator ==(TypeId left, TypeId right)
        {
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        /// <inheritdoc />
        public static bool operator !=(TypeId left, TypeId right) => !(left == right);

        /// <inheritdoc />
        public static bool operator ==(TypeId left, string right)
        {
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(new TypeId(right));
        }

        /// <inheritdoc />
        public static bool operator !=(TypeId left, string right) => !(left == right);
    }
}
