using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.MeshAPI
{
    /// <summary>
    /// Reads a mesh from its binary layout. The same layout is used by the ".tmp" file that the geometry toolkit
    /// writes into <see cref="MeshIO.TempJSONPath"/>, by the memory-mapped files of <see cref="MeshBinarySerializer"/>
    /// and by the TTMESH files of <see cref="MeshIO"/>. Little-endian throughout:
    /// <code>
    ///   "MESH"                      4 ASCII bytes
    ///   u32 version                 1
    ///   u32 idLength, then idLength bytes of the mesh ID in UTF-8
    ///   u8  flags                   1 = WantOutputColorInfo, 2 = MeshColor follows
    ///   [u8 red, green, blue, alpha]                       only with flag 2
    ///   u32 vertexCount, then vertexCount x (f64 x, y, z)
    ///   u32 faceCount, then for each face:
    ///       u32 cornerCount, then cornerCount x i32 vertex index
    ///       u32 normalCount, then normalCount x (f64 x, y, z)  (one a corner, or none)
    ///       u8  hasColor, then [u8 red, green, blue, alpha]  only when 1
    /// </code>
    /// </summary>
    public static class MeshBinaryDeserializer
    {
        /// <summary>
        /// The serializer writes these same two values, so both ends always agree on the header.
        /// </summary>
        internal static readonly byte[] Magic = Encoding.ASCII.GetBytes("MESH");
        internal const uint Version = 1;

        /// <summary> Reads the mesh that starts at offset 0 of the view. </summary>
        /// <exception cref="MeshException">The view does not hold a mesh in this layout.</exception>
        public static Mesh DeserializeMeshFromAccessor(MemoryMappedViewAccessor accessor)
        {
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));
            // The accessor throws ArgumentException when a read runs past its capacity, and
            // UnauthorizedAccessException when the view cannot be read. Both become MeshException.
            try
            {
                // pos moves past each field as it is read, so the reads must follow the layout's
                // order exactly.
                long pos = 0;
                byte[] magic = new byte[Magic.Length];
                accessor.ReadArray(pos, magic, 0, magic.Length);
                pos += magic.Length;
                // The header is checked before anything else, so data in any other layout fails at
                // once with MeshException.
                if (!magic.AsSpan().SequenceEqual(Magic) || accessor.ReadUInt32(pos) != Version)
                    throw new MeshException("The data does not hold a mesh (expected \"MESH\" version 1).");
                pos += 4;

                var mesh = new Mesh();
                uint idLength = ReadCount(accessor, ref pos);
                // The length is checked against the bytes left before the array is allocated. With
                // capacity 100 and pos 12, at most 88 bytes are allowed.
                if (idLength > accessor.Capacity - pos)
                    throw new MeshException("The mesh data is truncated or damaged: the mesh ID is longer than the data.");
                byte[] id = new byte[idLength];
                accessor.ReadArray(pos, id, 0, id.Length);
                pos += id.Length;
                mesh.ID = Encoding.UTF8.GetString(id);

                // pos++ reads this byte and then moves past it.
                byte flags = accessor.ReadByte(pos++);
                mesh.WantOutputColorInfo = (flags & 1) != 0;
                if ((flags & 2) != 0)
                    mesh.MeshColor = ReadColor(accessor, ref pos);

                // Counts are not checked in advance. A damaged count reads on until the accessor
                // runs out, and that ends in MeshException.
                uint vertexCount = ReadCount(accessor, ref pos);
                for (uint i = 0; i < vertexCount; i++)
                    mesh.Vertices.Add(new Vertex(ReadDouble(accessor, ref pos), ReadDouble(accessor, ref pos), ReadDouble(accessor, ref pos)));

                uint faceCount = ReadCount(accessor, ref pos);
                for (uint f = 0; f < faceCount; f++)
                {
                    var face = new Face();
                    uint cornerCount = ReadCount(accessor, ref pos);
                    // Corners are i32, so the loop header moves pos by 4 after each one.
                    for (uint c = 0; c < cornerCount; c++, pos += 4)
                        face.Corners.Add(accessor.ReadInt32(pos));
                    uint normalCount = ReadCount(accessor, ref pos);
                    for (uint n = 0; n < normalCount; n++)
                        face.Normals.Add(new Normal(ReadDouble(accessor, ref pos), ReadDouble(accessor, ref pos), ReadDouble(accessor, ref pos)));
                    // Only the value 1 means a colour follows. Any other byte means none.
                    if (accessor.ReadByte(pos++) == 1)
                        face.FaceColor = ReadColor(accessor, ref pos);
                    mesh.Faces.Add(face);
                }
                return mesh;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                throw new MeshException($"The mesh data is truncated or damaged: {ex.Message}", ex);
            }
        }

        private static uint ReadCount(MemoryMappedViewAccessor accessor, ref long pos)
        {
            uint count = accessor.ReadUInt32(pos);
            pos += 4;
            return count;
        }

        private static double ReadDouble(MemoryMappedViewAccessor accessor, ref long pos)
        {
            double value = accessor.ReadDouble(pos);
            pos += 8;
            return value;
        }

        private static Color ReadColor(MemoryMappedViewAccessor accessor, ref long pos)
        {
            var color = new Color(accessor.ReadByte(pos), accessor.ReadByte(pos + 1), accessor.ReadByte(pos + 2), accessor.ReadByte(pos + 3));
            pos += 4;
            return color;
        }
    }
}
