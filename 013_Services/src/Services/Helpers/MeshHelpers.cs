/*
 * Moves meshes between the gRPC MeshDataMsg and the library's Mesh, and turns a Mesh into bytes or
 * a file. Messages arrive in one of two encodings, either packed byte blobs holding native-order
 * doubles and ints or repeated numeric fields; ReconstructMesh picks the decoder, and
 * SerializeMeshToMsg always writes the packed form. Both encodings share one layout: three doubles
 * per vertex, a corner count per face plus all corner indices flattened in face order, three
 * normal doubles per corner aligned with the corners, and four color ints per face. The readers
 * skip trailing data that doesn't fill a whole item instead of throwing.
 */
using System.Runtime.InteropServices;
using Autodesk.GeometryUtilitiesService.Grpc;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Google.Protobuf.Collections;

namespace Autodesk.GeometryUtilitiesService.Services.Helpers;

public static class MeshHelpers
{
    public static Mesh ReconstructMesh(MeshDataMsg md)
    {
        // The choice rests on vertices alone, so a message whose vertex blob is empty takes the
        // repeated path even if its face blobs are filled.
        bool hasPacked = md.PackedVertices is not null && !md.PackedVertices.IsEmpty;

        if (!hasPacked)
            return ReconstructFromRepeated(md);

        return ReconstructFromPacked(md);
    }

    private static Mesh ReconstructFromPacked(MeshDataMsg md)
    {
        var mesh = new Mesh();
        // Cast keeps only whole doubles, so a 50-byte blob gives 6 doubles and the loop below
        // builds 2 vertices; VertexCount only sizes the list and doesn't limit it.
        var vertices = MemoryMarshal.Cast<byte, double>(md.PackedVertices.Span);
        var vertexList = new List<Vertex>(md.VertexCount);
        for (int i = 0; i + 2 < vertices.Length; i += 3)
        {
            vertexList.Add(new Vertex(vertices[i], vertices[i + 1], vertices[i + 2]));
        }
        mesh.Vertices = vertexList;

        var faceCornerCounts = MemoryMarshal.Cast<byte, int>(md.PackedFaceCornerCounts.Span);
        var faceCorners = MemoryMarshal.Cast<byte, int>(md.PackedFaceCorners.Span);
        // Normals and face colors are optional, and a default span is empty; the per-face checks
        // below use that to leave Normals and FaceColor unset.
        var normals = default(ReadOnlySpan<double>);
        if (md.PackedNormals is not null && !md.PackedNormals.IsEmpty)
            normals = MemoryMarshal.Cast<byte, double>(md.PackedNormals.Span);

        var faceColors = default(ReadOnlySpan<int>);
        if (md.PackedFaceColors is not null && !md.PackedFaceColors.IsEmpty)
            faceColors = MemoryMarshal.Cast<byte, int>(md.PackedFaceColors.Span);

        var faceList = new List<Face>(faceCornerCounts.Length);
        int cornerOffset = 0;
        int normalPerFaceCornerOffset = 0;
        for (int f = 0; f < faceCornerCounts.Length; f++)
        {
            int cornerCount = faceCornerCounts[f];
            var face = new Face();

            var cornerList = new List<int>(cornerCount);
            // A count larger than the remaining indices yields a shorter face, but cornerOffset
            // still advances by the full count, so later faces keep their positions.
            for (int c = 0; c < cornerCount && cornerOffset + c < faceCorners.Length; c++)
            {
                cornerList.Add(faceCorners[cornerOffset + c]);
            }
            face.Corners = cornerList;

            if (!normals.IsEmpty)
            {
                var normList = new List<Normal>(cornerCount);
                for (int c = 0; c < cornerCount; c++)
                {
                    // Normals are indexed by the running corner total: with faces of 3 and 4
                    // corners, the second face's first normal starts at double (3+0)*3 = 9.
                    int nOff = (normalPerFaceCornerOffset + c) * 3;
                    if (nOff + 2 < normals.Length)
                    {
                        normList.Add(new Normal(normals[nOff], normals[nOff + 1], normals[nOff + 2]));
                    }
                }
                face.Normals = normList;
            }

            if (!faceColors.IsEmpty)
            {
                // Face f owns ints f*4 to f*4+3 in red, green, blue, alpha order; a face past the
                // end of the blob gets no color.
                int cOff = f * 4;
                if (cOff + 3 < faceColors.Length)
                {
                    face.FaceColor = new Color(faceColors[cOff], faceColors[cOff + 1], faceColors[cOff + 2], faceColors[cOff + 3]);
                }
            }

            faceList.Add(face);
            cornerOffset += cornerCount;
            normalPerFaceCornerOffset += cornerCount;
        }
        mesh.Faces = faceList;

        ApplyMeshColor(mesh, md);
        mesh.WantOutputColorInfo = md.WantOutputColorInfo;

        return mesh;
    }

    private static Mesh ReconstructFromRepeated(MeshDataMsg md)
    {
        var mesh = new Mesh();

        var vertexList = new List<Vertex>(md.Vertices.Count / 3);
        // A value count not divisible by three drops its last one or two values, so 8 values give
        // 2 vertices.
        for (int v = 0; v + 2 < md.Vertices.Count; v += 3)
        {
            vertexList.Add(new Vertex(md.Vertices[v], md.Vertices[v + 1], md.Vertices[v + 2]));
        }
        mesh.Vertices = vertexList;

        var faceList = new List<Face>(md.FaceCornerCounts.Count);
        int cornerOffset = 0;
        int normalOffset = 0;
        for (int f = 0; f < md.FaceCornerCounts.Count; f++)
        {
            int cornerCount = md.FaceCornerCounts[f];
            var face = new Face();

            var cornerList = new List<int>(cornerCount);
            for (int c = 0; c < cornerCount && cornerOffset + c < md.FaceCorners.Count; c++)
            {
                cornerList.Add(md.FaceCorners[cornerOffset + c]);
            }
            face.Corners = cornerList;

            // Unlike the packed path, every face gets a Normals list here, and it is empty when
            // the message carries no normals.
            var normList = new List<Normal>(cornerCount);
            for (int c = 0; c < cornerCount; c++)
            {
                int nOff = (normalOffset + c) * 3;
                if (nOff + 2 < md.Normals.Count)
                {
                    normList.Add(new Normal(md.Normals[nOff], md.Normals[nOff + 1], md.Normals[nOff + 2]));
                }
            }
            face.Normals = normList;

            // Colors are checked face by face: with 8 color ints, faces 0 and 1 get colors and
            // face 2, at offset 8, gets none.
            int cOff = f * 4;
            if (cOff + 3 < md.FaceColors.Count)
            {
                face.FaceColor = new Color(md.FaceColors[cOff], md.FaceColors[cOff + 1], md.FaceColors[cOff + 2], md.FaceColors[cOff + 3]);
            }

            faceList.Add(face);
            cornerOffset += cornerCount;
            normalOffset += cornerCount;
        }
        mesh.Faces = faceList;

        ApplyMeshColor(mesh, md);
        mesh.WantOutputColorInfo = md.WantOutputColorInfo;

        return mesh;
    }

    private static void ApplyMeshColor(Mesh mesh, MeshDataMsg md)
    {
        // The channel fields are read only when HasColor is set, so the flag, not the values,
        // decides whether MeshColor is assigned.
        if (!md.HasColor)
            return;
        mesh.MeshColor = new Color((int)md.ColorR, (int)md.ColorG, (int)md.ColorB, (int)md.ColorA);
    }

    public static byte[] SerializeMeshToBytes(Mesh mesh)
    {
        // Takes the first 12 characters of "gus-" followed by the 32-digit GUID, which gives
        // "gus-" plus 8 hex digits as a short map name.
        var mmfName = $"gus-{Guid.NewGuid():N}"[..12];
        var filePath = Autodesk.GeometryUtilities.MeshAPI.MeshBinarySerializer.SerializeToMemoryMappedFile(mesh, mmfName);

        try
        {
            // Off Windows the map is a file of that name in the temp folder (MeshBinarySerializer).
            if (!OperatingSystem.IsWindows()) return File.ReadAllBytes(Path.Combine(Path.GetTempPath(), filePath));
            using var mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(filePath);
            using var view = mmf.CreateViewStream();
            var buffer = new byte[view.Length];
            view.ReadExactly(buffer);
            return buffer;
        }
        finally
        {
            // Runs even when reading throws, so DisposeMemoryMappedFile is called for the returned
            // name whether or not the read succeeds.
            Autodesk.GeometryUtilities.MeshAPI.MeshBinarySerializer.DisposeMemoryMappedFile(filePath);
        }
    }

    public static void WriteMeshToFile(Mesh mesh, string filePath)
    {
        Autodesk.GeometryUtilities.MeshAPI.MeshIO.WriteTo(mesh, filePath);
    }

    public static bool HasMeshPayload(MeshDataMsg md)
    {
        if (md.PackedVertices is not null && !md.PackedVertices.IsEmpty)
            return true;
        return md.Vertices.Count > 0;
    }

    public static MeshDataMsg SerializeMeshToMsg(Mesh mesh)
    {
        var md = new MeshDataMsg
        {
            VertexCount = mesh.Vertices?.Count ?? 0,
            FaceCount = mesh.Faces?.Count ?? 0,
            WantOutputColorInfo = mesh.WantOutputColorInfo
        };

        if (mesh.Vertices?.Count > 0)
        {
            var packedVertices = new double[mesh.Vertices.Count * 3];
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                packedVertices[i * 3] = mesh.Vertices[i].X;
                packedVertices[i * 3 + 1] = mesh.Vertices[i].Y;
                packedVertices[i * 3 + 2] = mesh.Vertices[i].Z;
            }
            // AsBytes reinterprets the doubles in native byte order, which matches the Cast used
            // when decoding; CopyFrom copies those bytes into the message.
            md.PackedVertices = Google.Protobuf.ByteString.CopyFrom(MemoryMarshal.AsBytes(packedVertices.AsSpan()));
        }

        if (mesh.Faces?.Count > 0)
        {
            var faceCornerCounts = new int[mesh.Faces.Count];
            int totalCorners = 0;
            for (int f = 0; f < mesh.Faces.Count; f++)
            {
                // A face with null Corners counts as 0 corners, and the loop below skips it, so
                // counts and indices stay in step.
                faceCornerCounts[f] = mesh.Faces[f].Corners?.Count ?? 0;
                totalCorners += faceCornerCounts[f];
            }

            var faceCorners = new int[totalCorners];
            int ci = 0;
            foreach (var face in mesh.Faces)
            {
                if (face.Corners is null) continue;
                foreach (var c in face.Corners)
                {
                    faceCorners[ci++] = c;
                }
            }

            md.PackedFaceCornerCounts = Google.Protobuf.ByteString.CopyFrom(MemoryMarshal.AsBytes(faceCornerCounts.AsSpan()));
            md.PackedFaceCorners = Google.Protobuf.ByteString.CopyFrom(MemoryMarshal.AsBytes(faceCorners.AsSpan()));

            // Normals are written only if some face has one, and then a slot is written for every
            // corner of every face.
            bool hasNormals = mesh.Faces.Any(f => f.Normals?.Count > 0);
            if (hasNormals)
            {
                int totalNormalFloats = totalCorners * 3;
                var packedNormals = new double[totalNormalFloats];
                int ni = 0;
                foreach (var face in mesh.Faces)
                {
                    int faceCornerCount = face.Corners?.Count ?? 0;
                    for (int c = 0; c < faceCornerCount; c++)
                    {
                        if (face.Normals is not null && c < face.Normals.Count)
                        {
                            var n = face.Normals[c];
                            packedNormals[ni] = n.X;
                            packedNormals[ni + 1] = n.Y;
                            packedNormals[ni + 2] = n.Z;
                        }
                        // The offset moves past each corner whether or not it had a normal and
                        // leaves zeros there, so normal k always belongs to corner k; a face with
                        // 4 corners but 2 normals gets 6 real and 6 zero doubles.
                        ni += 3;
                    }
                }
                md.PackedNormals = Google.Protobuf.ByteString.CopyFrom(MemoryMarshal.AsBytes(packedNormals.AsSpan()));
            }

            bool hasFaceColors = mesh.Faces.Any(f => f.FaceColor is not null);
            if (hasFaceColors)
            {
                // Once any face has a color, every face gets four slots; faces without one stay as
                // zeros and decode as a color of 0,0,0,0.
                var packedFaceColors = new int[mesh.Faces.Count * 4];
                for (int f = 0; f < mesh.Faces.Count; f++)
                {
                    var color = mesh.Faces[f].FaceColor;
                    if (color is not null)
                    {
                        packedFaceColors[f * 4] = color.Red;
                        packedFaceColors[f * 4 + 1] = color.Green;
                        packedFaceColors[f * 4 + 2] = color.Blue;
                        packedFaceColors[f * 4 + 3] = color.Alpha;
                    }
                }
                md.PackedFaceColors = Google.Protobuf.ByteString.CopyFrom(MemoryMarshal.AsBytes(packedFaceColors.AsSpan()));
            }
        }

        // HasColor marks that the channels hold a real color, since ApplyMeshColor reads them only
        // when the flag is set.
        if (mesh.MeshColor is not null)
        {
            md.HasColor = true;
            md.ColorR = mesh.MeshColor.Red;
            md.ColorG = mesh.MeshColor.Green;
            md.ColorB = mesh.MeshColor.Blue;
            md.ColorA = mesh.MeshColor.Alpha;
        }

        return md;
    }
}
