using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Autodesk.GeometryUtilities.MeshAPI
{
    /// <summary>
    /// Reads and writes meshes as TTMESH files (".ttmesh"). A TTMESH file holds one mesh in the binary layout described
    /// on <see cref="MeshBinaryDeserializer"/>: the bytes "MESH", version 1, the mesh ID, the mesh colour and the
    /// want-colour flag, the vertices, then each face with its corner indices, corner normals and colour. The
    /// geometry toolkit's ".tmp" mesh files and the maps of <see cref="MeshBinarySerializer"/> hold the same bytes.
    /// </summary>
    public static class MeshIO
    {
        /// <summary> The folder in which the geometry toolkit leaves its mesh files (".tmp") for this process to read. </summary>
        public static string TempJSONPath(Mesh mesh)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "JSON")).FullName;
        }

        /// <summary> Reads a TTMESH file into the given mesh. </summary>
        /// <exception cref="MeshException">The file is missing or does not hold a mesh.</exception>
        public static void ReadFrom(Mesh mesh, string path)
        {
            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh));
            Mesh read;
            try
            {
                using var mappedFile = MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
                using var accessor = mappedFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
                read = MeshBinaryDeserializer.DeserializeMeshFromAccessor(accessor);
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                throw new MeshException($"Cannot read mesh file '{path}': {ex.Message}", ex);
            }
            mesh.ID = read.ID;
            mesh.MeshColor = read.MeshColor;
            mesh.WantOutputColorInfo = read.WantOutputColorInfo;
            mesh.Vertices = read.Vertices;
            mesh.Faces = read.Faces;
        }

        /// <summary> Reads TTMESH files; the result maps each path that could be read to its mesh. </summary>
        public static Dictionary<string, Mesh> ReadFrom(IEnumerable<string> paths)
        {
            var meshes = new Dictionary<string, Mesh>();
            foreach (string path in paths)
            {
                var mesh = new Mesh();
                try
                {
                    ReadFrom(mesh, path);
                    meshes[path] = mesh;
                }
                catch (MeshException)
                {
                    // A file that cannot be read is left out; callers look each path up.
                }
            }
            return meshes;
        }

        /// <summary> Writes the mesh to a TTMESH file, replacing any file of that name. </summary>
        /// <exception cref="MeshException">The file cannot be written.</exception>
        public static void WriteTo(Mesh mesh, string path)
        {
            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh));
            try
            {
                using var stream = File.Create(path);
                MeshBinarySerializer.Write(mesh, stream);
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                throw new MeshException($"Cannot write mesh file '{path}': {ex.Message}", ex);
            }
        }

        /// <summary> Writes each mesh to its TTMESH file. </summary>
        public static void WriteTo(IEnumerable<(Mesh mesh, string path)> meshesAndPaths)
        {
            foreach (var (mesh, path) in meshesAndPaths)
                WriteTo(mesh, path);
        }
    }
}
