/*
 * Turns a mesh into the bytes that MeshBinaryDeserializer reads back, written either to a stream
 * through Write or to a memory-mapped file that another process can open by name.
 * SerializeToMemoryMappedFile encodes the whole mesh in memory first, then sizes the map to that
 * length and copies the bytes in. It keeps the map in a shared, locked dictionary so the map stays
 * open after the call returns. The returned name must later be passed to DisposeMemoryMappedFile
 * to release the map, and reusing a name replaces the earlier map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.MeshAPI
{
    /// <summary>
    /// Writes meshes in the binary layout described on <see cref="MeshBinaryDeserializer"/>, into named memory-mapped
    /// files or streams. Named maps exist only on Windows; elsewhere the map is backed by a file of the same name in
    /// the temp folder (<c>Path.Combine(Path.GetTempPath(), name)</c>), which another process can open.
    /// </summary>
    public static class MeshBinarySerializer
    {
        /// <summary>
        /// Holds each map this process made, keyed by name, so its handle stays open until
        /// disposed; access is guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, MemoryMappedFile> _activeMemoryMappedFiles = new Dictionary<string, MemoryMappedFile>();

        /// <summary> Writes the mesh into a new memory-mapped file and returns the file's name. </summary>
        public static string SerializeToMemoryMappedFile(Mesh mesh, string mappedFileName = null)
        {
            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh));
            // With no name given, a new GUID in "N" form (32 hex digits, no hyphens) keeps names
            // from clashing.
            if (string.IsNullOrEmpty(mappedFileName))
                mappedFileName = $"MeshData_{Guid.NewGuid():N}";

            // The mesh is encoded first so that the map can be created at exactly the encoded
            // length.
            var buffer = new MemoryStream();
            Write(mesh, buffer);
            lock (_activeMemoryMappedFiles)
            {
                // A map already held under this name is disposed before a new one of that name is
                // created.
                if (_activeMemoryMappedFiles.Remove(mappedFileName, out var previous))
                    previous.Dispose();
            }
            var mappedFile = OperatingSystem.IsWindows()
                ? MemoryMappedFile.CreateNew(mappedFileName, buffer.Length)
                : MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), mappedFileName), FileMode.Create, null, buffer.Length);
            using (var view = mappedFile.CreateViewStream())
                buffer.WriteTo(view);

            lock (_activeMemoryMappedFiles)
            {
                // Checked again because another call may have stored the same name between the two
                // locks; that map is disposed and replaced by this one.
                if (_activeMemoryMappedFiles.Remove(mappedFileName, out var existing))
                    existing.Dispose();
                _activeMemoryMappedFiles[mappedFileName] = mappedFile;
            }
            return mappedFileName;
        }

        /// <summary> Frees a memory-mapped file made by <see cref="SerializeToMemoryMappedFile"/>. </summary>
        public static void DisposeMemoryMappedFile(string mappedFileName)
        {
            if (string.IsNullOrEmpty(mappedFileName))
                return;
            lock (_activeMemoryMappedFiles)
            {
                if (_activeMemoryMappedFiles.Remove(mappedFileName, out var mappedFile))
                    mappedFile.Dispose();
            }
            // The backing temp file is deleted even when this process holds no map of that name.
            if (!OperatingSystem.IsWindows())
                File.Delete(Path.Combine(Path.GetTempPath(), mappedFileName));
        }

        /// <summary> Writes the mesh in the binary layout to a stream. </summary>
        internal static void Write(Mesh mesh, Stream stream)
        {
            // leaveOpen keeps the caller's stream usable afterwards; the caller owns the stream
            // and closes it.
            using var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            writer.Write(MeshBinaryDeserializer.Magic);
            writer.Write(MeshBinaryDeserializer.Version);
            byte[] id = Encoding.UTF8.GetBytes(mesh.ID);
            writer.Write((uint)id.Length);
            writer.Write(id);
            // For example, WantOutputColorInfo true with a MeshColor gives 1 | 2 = 3, and neither
            // gives 0.
            writer.Write((byte)((mesh.WantOutputColorInfo ? 1 : 0) | (mesh.MeshColor != null ? 2 : 0)));
            if (mesh.MeshColor != null)
                WriteColor(writer, mesh.MeshColor);

            // A null list is written as a count of 0, so reading it back gives an empty list.
            var vertices = mesh.Vertices ?? new List<Vertex>();
            writer.Write((uint)vertices.Count);
            foreach (var v in vertices)
                WriteXYZ(writer, v.X, v.Y, v.Z);

            var faces = mesh.Faces ?? new List<Face>();
            writer.Write((uint)faces.Count);
            foreach (var face in faces)
            {
                var corners = face.Corners ?? new List<int>();
                writer.Write((uint)corners.Count);
                foreach (int c in corners)
                    writer.Write(c);
                var normals = face.Normals ?? new List<Normal>();
                writer.Write((uint)normals.Count);
                foreach (var n in normals)
                    WriteXYZ(writer, n.X, n.Y, n.Z);
                // This 0 or 1 byte tells the reader whether four colour bytes follow.
                writer.Write((byte)(face.FaceColor != null ? 1 : 0));
                if (face.FaceColor != null)
                    WriteColor(writer, face.FaceColor);
            }
        }

        private static void WriteXYZ(BinaryWriter writer, double x, double y, double z)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        private static void WriteColor(BinaryWriter writer, Color color)
        {
            // Each channel is one byte, matching the reader's four ReadByte calls.
            writer.Write((byte)color.Red);
            writer.Write((byte)color.Green);
            writer.Write((byte)color.Blue);
            writer.Write((byte)color.Alpha);
        }
    }
}
