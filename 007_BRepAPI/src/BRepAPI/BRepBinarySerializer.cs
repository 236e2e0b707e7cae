/*
 * Writes a Body into a named memory-mapped file in a flat binary layout and keeps each map open in
 * a static registry until it is disposed. SerializeToMemoryMappedFile sizes the buffer with
 * CalculateBufferSize, which mirrors the byte counts of SerializeBodyToBuffer and adds 1024 bytes
 * of slack. It then creates the map, a named map on Windows or a same-named file in the temp
 * directory elsewhere, writes through a view accessor and records the map under its name. The
 * layout is a header, the ID string, vertex positions, edges with vertex indices and curves, then
 * lumps, shells, faces, loops and coedges with edge indices. Every registry access is locked, and
 * any change to a writer must be matched in the size calculator, or writes can run past the view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// Serializer that converts BRep bodies to binary format for memory mapped files.
    /// </summary>
    public static class BRepBinarySerializer
    {
        /// <summary>
        /// File format version constant.
        /// </summary>
        private const uint FORMAT_VERSION = 1;

        /// <summary>
        /// Magic bytes identifier for the binary format.
        /// </summary>
        private static readonly byte[] MAGIC_BYTES = Encoding.ASCII.GetBytes("BREP");

        /// <summary>
        /// Curve type enumeration.
        /// </summary>
        private enum CurveType : byte
        {
            /// <summary>
            /// These values are the first byte of each curve record. Unknown is written both for a
            /// null curve, which has no further bytes, and for a non-null curve of another class,
            /// which is still followed by its 17-byte parameter range.
            /// </summary>
            Unknown = 0,
            Line = 1,
            Circle = 2,
            Ellipse = 3,
            BCurve = 4
        }

        /// <summary>
        /// Surface type enumeration.
        /// </summary>
        private enum SurfaceType : byte
        {
            /// <summary>
            /// Each surface record starts with one of these bytes. Unknown with nothing after it
            /// means a null surface, while Unknown from an unrecognised class is followed by its
            /// two 17-byte parameter ranges and nothing else.
            /// </summary>
            Unknown = 0,
            Plane = 1,
            Cone = 2,
            Torus = 3,
            Sphere = 4,
            BSurface = 5,
            EllipticalCone = 6,
            Cylinder = 7,
            EllipticalCylinder = 8
        }

        /// <summary>
        /// Dictionary to track dynamically allocated memory mapped files.
        /// </summary>
        private static readonly Dictionary<string, MemoryMappedFile> _activeMemoryMappedFiles = new Dictionary<string, MemoryMappedFile>();

        /// <summary>
        /// Serializes a BRep body to memory mapped file format.
        /// </summary>
        /// <param name="body">The body to serialize.</param>
        /// <param name="mappedFileName">Name for the memory mapped file (optional).</param>
        /// <returns>Name of the created memory mapped file.</returns>
        public static string SerializeToMemoryMappedFile(Body body, string mappedFileName = null)
        {
            // The null check comes before any map is created or the registry is touched, so a null
            // body leaves no state behind.
            if (body == null)
                throw new ArgumentNullException(nameof(body));

            // With no name given, one is built from a GUID in N format, that is "BRepData_" plus
            // 32 hex digits, so repeated calls get distinct names.
            if (string.IsNullOrEmpty(mappedFileName))
                mappedFileName = $"BRepData_{Guid.NewGuid():N}";

            // Calculate required buffer size
            long bufferSize = CalculateBufferSize(body);

            // Sizing runs outside the lock; only the registry updates are serialised.
            lock (_activeMemoryMappedFiles)
            {
                // A map already tracked under this name is disposed before a new one of the same
                // name is created; off Windows the backing temp file is then opened with
                // FileMode.Create, which overwrites it.
                if (_activeMemoryMappedFiles.Remove(mappedFileName, out var previous))
                    previous.Dispose();
            }

            // Create memory mapped file with the required size (off Windows, named maps are backed by a temp file of that name)
            var mappedFile = OperatingSystem.IsWindows()
                ? MemoryMappedFile.CreateNew(mappedFileName, bufferSize)
                : MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), mappedFileName), FileMode.Create, null, bufferSize);

            // Create a view accessor to write directly to memory mapped file
            using (var accessor = mappedFile.CreateViewAccessor(0, bufferSize))
            {
                // Serialize directly to the memory mapped file
                SerializeBodyToBuffer(body, accessor);
            }

            // Store the memory mapped file for later cleanup
            lock (_activeMemoryMappedFiles)
            {
                // Remove any existing mapped file with same name
                if (_activeMemoryMappedFiles.TryGetValue(mappedFileName, out var existing))
                {
                    // Between the first and second lock another call may have registered a map
                    // under the same name; that map is disposed and replaced by the one just
                    // written, so the registry holds at most one map per name.
                    existing.Dispose();
                }

                // The registry keeps the map alive after this method returns; it is released only
                // through DisposeMemoryMappedFile or DisposeAllMemoryMappedFiles.
                _activeMemoryMappedFiles[mappedFileName] = mappedFile;
            }

            // Return the name of the memory mapped file
            return mappedFileName;
        }

        /// <summary>
        /// Disposes and frees the buffer for a specific memory mapped file.
        /// </summary>
        /// <param name="mappedFileName">Name of the memory mapped file to dispose.</param>
        public static void DisposeMemoryMappedFile(string mappedFileName)
        {
            // Null or empty names are ignored without touching the registry or the file system.
            if (string.IsNullOrEmpty(mappedFileName))
                return;

            lock (_activeMemoryMappedFiles)
            {
                // Names that were never registered or were already disposed are skipped here, so a
                // second call for the same name does nothing to the registry.
                if (_activeMemoryMappedFiles.TryGetValue(mappedFileName, out var mappedFile))
                {
                    mappedFile.Dispose();
                    _activeMemoryMappedFiles.Remove(mappedFileName);
                }
            }
            // The temp-file delete runs outside the lock and whether or not the name was tracked;
            // File.Delete does nothing when the file is absent.
            if (!OperatingSystem.IsWindows())
                File.Delete(Path.Combine(Path.GetTempPath(), mappedFileName));
        }

        /// <summary>
        /// Disposes and frees buffers for all memory mapped files.
        /// </summary>
        public static void DisposeAllMemoryMappedFiles()
        {
            // Holding the lock for the whole loop keeps other calls from adding or removing
            // entries while the dictionary is enumerated and cleared.
            lock (_activeMemoryMappedFiles)
            {
                foreach (var mappedFile in _activeMemoryMappedFiles)
                {
                    mappedFile.Value.Dispose();
                    // Off Windows each map is backed by a temp-directory file named after its key,
                    // so that file is removed after its map is disposed.
                    if (!OperatingSystem.IsWindows())
                        File.Delete(Path.Combine(Path.GetTempPath(), mappedFile.Key));
                }
                // Clearing after the loop rather than inside it avoids changing the dictionary
                // during enumeration.
                _activeMemoryMappedFiles.Clear();
            }
        }

        /// <summary>
        /// Cleans up temporary file that was created for the memory mapped file.
        /// </summary>
        /// <param name="mappedFileName">Name of the memory mapped file.</param>
        /// <param name="outputFolder">Output folder containing the temp file.</param>
        public static void CleanupTemporaryFile(string mappedFileName, string outputFolder)
        {
            // Both the name and the folder must be non-empty; otherwise nothing happens.
            if (string.IsNullOrEmpty(mappedFileName) || string.IsNullOrEmpty(outputFolder))
                return;

            // Any failure while checking for or deleting the file is swallowed, so this method
            // never throws.
            try
            {
                // The path checked is "<outputFolder>/<mappedFileName>.tmp", which differs from
                // the temp-directory path used when creating maps off Windows.
                var tempFilePath = Path.Combine(outputFolder, mappedFileName + ".tmp");
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
            catch (Exception)
            {
                // Ignore cleanup errors
            }
        }

        /// <summary>
        /// Calculates the buffer size needed for the body.
        /// </summary>
        private static long CalculateBufferSize(Body body)
        {
            // The total must cover every byte SerializeBodyToBuffer writes, because writing beyond
            // the view's capacity throws. Example: a body with ID "abc", 8 vertices and no edges
            // or lumps gives 32 + 4 + 196 + 4 + 4 + 1024 = 1264 bytes.
            long size = 0;

            // Header size
            size += 32; // All header fields

            // Body ID string
            size += Encoding.UTF8.GetByteCount(body.ID) + 1; // +1 for null terminator

            // Vertices
            size += 4 + (body.Vertices.Count * 24); // Count + 3 doubles per vertex

            // Edges
            size += 4; // Count
            // Each edge costs 9 fixed bytes plus its curve, so an edge on a Line takes 9 + 1 + 17
            // + 48 = 75 bytes.
            foreach (var edge in body.Edges)
            {
                size += 9; // Vertex indices + reversed
                size += CalculateCurveSize(edge.Geometry);
            }

            // Lumps
            size += 4; // Count
            // Lumps, shells, faces and loops each add a 4-byte count for their children, mirroring
            // the nested loops of the writer.
            foreach (var lump in body.Lumps)
            {
                size += 4; // Shell count
                foreach (var shell in lump.Shells)
                {
                    size += 4; // Face count
                    foreach (var face in shell.Faces)
                    {
                        size += 1; // Orientation
                        size += CalculateSurfaceSize(face.Geometry);
                        size += 4; // Loop count
                        foreach (var loop in face.Loops)
                        {
                            size += 4; // Coedge count
                            foreach (var coedge in loop.CoEdges)
                            {
                                // Each coedge is a 4-byte edge index plus a 1-byte reversed flag.
                                size += 5; // Edge index + reversed
                            }
                        }
                    }
                }
            }

            // Add some buffer for safety
            size += 1024;

            return size;
        }

        /// <summary>
        /// Calculate the buffer size needed for a curve.
        /// </summary>
        private static long CalculateCurveSize(Curve curve)
        {
            // A null curve costs only its type byte, matching WriteCurve, which writes nothing
            // after it.
            long size = 1; // Type
            if (curve == null) return size;

            // Any non-null curve, even an unrecognised one, has a 17-byte range: a 1-byte type and
            // two 8-byte bounds.
            size += 17; // ParamRange (type + low + high)

            if (curve is Line line)
            {
                size += 24 + 24; // Position + Direction
            }
            else if (curve is Circle circle)
            {
                // A circle's radius is written as a three-component vector, so it takes a full
                // 24-byte group.
                size += 24 + 24 + 24; // Center + Normal + Radius
            }
            else if (curve is Ellipse ellipse)
            {
                size += 24 + 24 + 24 + 8; // Center + Normal + MajorRadius + RadiusRatio
            }
            else if (curve is BCurve nurbs)
            {
                // Example: a curve with 8 knots, 4 control points and 4 weights needs 4 + 68 + 100
                // + 36 = 208 bytes here, plus 18 for the type and range.
                size += 4; // Degree
                size += 4 + (nurbs.Knots.Count * 8);
                size += 4 + (nurbs.ControlPoints.Count * 24);
                size += 4 + (nurbs.Weights.Count * 8);
            }

            return size;
        }

        /// <summary>
        /// Calculate the buffer size needed for a surface.
        /// </summary>
        private static long CalculateSurfaceSize(Surface surface)
        {
            long size = 1; // Type
            if (surface == null) return size;

            // Every non-null surface carries two ranges, U then V, at 17 bytes each.
            size += 34; // U and V param ranges (17 each)

            if (surface is Plane plane)
            {
                size += 24 + 24 + 24; // Origin + Normal + UAxis
            }
            else if (surface is Cone cone)
            {
                size += 24 + 24 + 24 + 8 + 8; // Center + Axis + Radius + Angle + Scale
            }
            else if (surface is EllipticalCone econe)
            {
                size += 24 + 24 + 24 + 8 + 8 + 8; // Center + Axis + MajorRadius + RadiusRatio + Angle + GenCoordScale
            }
            else if (surface is Cylinder cyl)
            {
                size += 24 + 24 + 24 + 8; // Center + Axis + Radius + GenCoordScale
            }
            else if (surface is EllipticalCylinder ecyl)
            {
                size += 24 + 24 + 24 + 8 + 8; // Center + Axis + MajorRadius + RadiusRatio + GenCoordScale
            }
            else if (surface is Torus torus)
            {
                // Torus radii are two scalars, while its centre, axis and coordinate axis are 24
                // bytes each and the lemon flag is one byte.
                size += 24 + 24 + 8 + 8 + 24 + 1; // Center + Axis + Radii + CoordAxis + Lemon
            }
            else if (surface is Sphere sphere)
            {
                size += 24 + 24 + 24; // Center + Radius + Axis
            }
            else if (surface is BSurface nurbs)
            {
                // The two degrees take 4 bytes each, as do the two derived indices written after
                // them; control points have no count prefix, so only 24 bytes per point is added.
                size += 8; // Degrees
                size += 8; // NURBS counts
                size += 4 + (nurbs.UKnots.Count * 8);
                size += 4 + (nurbs.VKnots.Count * 8);
                size += nurbs.ControlPoints.Count * 24;
                size += 4 + (nurbs.Weights.Count * 8);
            }

            return size;
        }

        /// <summary>
        /// Serializes body directly to memory mapped file view accessor.
        /// </summary>
        private static void SerializeBodyToBuffer(Body body, MemoryMappedViewAccessor accessor)
        {
            // The write order below defines the format, so a reader must consume fields in exactly
            // this sequence and size.
            long pos = 0;

            // Write header
            accessor.WriteArray(pos, MAGIC_BYTES, 0, MAGIC_BYTES.Length);
            // The header is 4 magic bytes, a 4-byte version, a 4-byte ID byte length, three 4-byte
            // counts for vertices, edges and lumps, then 12 zero bytes, 36 bytes in total.
            pos += MAGIC_BYTES.Length;

            // Multi-byte values go through MemoryMappedViewAccessor.Write, so they are stored in
            // the machine's native byte order.
            accessor.Write(pos, FORMAT_VERSION);
            pos += 4;

            // Body ID
            byte[] idBytes = Encoding.UTF8.GetBytes(body.ID);
            // The stored length counts UTF-8 bytes, not characters, and excludes the null
            // terminator written after the string; an ID "abc" stores 3 here and takes 4 bytes
            // below.
            accessor.Write(pos, (uint)idBytes.Length);
            pos += 4;
            accessor.Write(pos, (uint)body.Vertices.Count);
            pos += 4;
            accessor.Write(pos, (uint)body.Edges.Count);
            pos += 4;
            accessor.Write(pos, (uint)body.Lumps.Count);
            pos += 4;

            // Reserved bytes
            for (int i = 0; i < 12; i++)
            {
                // The reserved bytes are written explicitly as zeros.
                accessor.Write(pos, (byte)0);
                pos++;
            }

            // Write body ID string
            accessor.WriteArray(pos, idBytes, 0, idBytes.Length);
            pos += idBytes.Length;
            accessor.Write(pos, (byte)0); // Null terminator
            pos++;

            // Write vertices
            foreach (var vertex in body.Vertices)
            {
                // Vertices are written in collection order, and the edge records refer to them by
                // that order.
                WritePoint3d(accessor, ref pos, vertex.Position);
            }

            // Write edges
            foreach (var edge in body.Edges)
            {
                // Edge endpoints are stored as their positions in body.Vertices, looked up with
                // IndexOf, rather than as references.
                int startVertexIndex = body.Vertices.IndexOf(edge.Vertex1);
                int endVertexIndex = body.Vertices.IndexOf(edge.Vertex2);

                accessor.Write(pos, startVertexIndex);
                pos += 4;
                accessor.Write(pos, endVertexIndex);
                pos += 4;
                // The bool takes one byte.
                accessor.Write(pos, edge.Reversed);
                pos += 1;

                WriteCurve(accessor, ref pos, edge.Geometry);
            }

            // Write lumps
            foreach (var lump in body.Lumps)
            {
                // Each count precedes its children, so a reader can walk lumps, shells, faces,
                // loops and coedges without knowing totals in advance.
                accessor.Write(pos, (uint)lump.Shells.Count);
                pos += 4;

                foreach (var shell in lump.Shells)
                {
                    accessor.Write(pos, (uint)shell.Faces.Count);
                    pos += 4;

                    foreach (var face in shell.Faces)
                    {
                        // A face record is its reversed flag, its surface record, then its loop
                        // count and loops.
                        accessor.Write(pos, face.Reversed);
                        pos += 1;
                        WriteSurface(accessor, ref pos, face.Geometry);
                        accessor.Write(pos, (uint)face.Loops.Count);
                        pos += 4;

                        foreach (var loop in face.Loops)
                        {
                            accessor.Write(pos, (uint)loop.CoEdges.Count);
                            pos += 4;

                            foreach (var coedge in loop.CoEdges)
                            {
                                // Coedges refer to edges by position in body.Edges, the same order
                                // in which the edge records were written above.
                                int edgeIndex = body.Edges.IndexOf(coedge.Edge);
                                accessor.Write(pos, edgeIndex);
                                pos += 4;
                                accessor.Write(pos, coedge.Reversed);
                                pos += 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write a Point3d to buffer.
        /// </summary>
        private static void WritePoint3d(MemoryMappedViewAccessor accessor, ref long position, Point3d point)
        {
            // Each coordinate is an 8-byte double, so a point takes 24 bytes and advances the
            // caller's position by that amount through the ref parameter.
            accessor.Write(position, point.X); position += 8;
            accessor.Write(position, point.Y); position += 8;
            accessor.Write(position, point.Z); position += 8;
        }

        /// <summary>
        /// Write a Vector3d to buffer.
        /// </summary>
        private static void WriteVector3d(MemoryMappedViewAccessor accessor, ref long position, Vector3d vector)
        {
            accessor.Write(position, vector.X); position += 8;
            accessor.Write(position, vector.Y); position += 8;
            accessor.Write(position, vector.Z); position += 8;
        }

        /// <summary>
        /// Write a ParamRange to buffer.
        /// </summary>
        private static void WriteParamRange(MemoryMappedViewAccessor accessor, ref long position, ParamRange range)
        {
            // Only the low 8 bits of the range type are stored, because of the byte cast.
            accessor.Write(position, (byte)range.Type); position += 1;
            accessor.Write(position, range.Low); position += 8;
            accessor.Write(position, range.High); position += 8;
        }

        /// <summary>
        /// Write a curve to buffer.
        /// </summary>
        private static void WriteCurve(MemoryMappedViewAccessor accessor, ref long position, Curve curve)
        {
            // For null only the Unknown tag is written and no range follows.
            if (curve == null)
            {
                accessor.Write(position, (byte)CurveType.Unknown);
                position += 1;
                return;
            }

            // The tag comes from GetCurveType, while the fields that follow come from the type
            // checks below.
            CurveType type = GetCurveType(curve);
            accessor.Write(position, (byte)type); position += 1;

            WriteParamRange(accessor, ref position, curve.Range);

            // Each branch returns after its fields; a curve matching none of them leaves only its
            // tag and range in the buffer.
            if (curve is Line line)
            {
                WritePoint3d(accessor, ref position, line.Position);
                WriteVector3d(accessor, ref position, line.Direction);
                return;
            }

            if (curve is Circle circle)
            {
                WritePoint3d(accessor, ref position, circle.Center);
                WriteVector3d(accessor, ref position, circle.Normal);
                // Circle.Radius goes through WriteVector3d, so it is three doubles, not a single
                // scalar.
                WriteVector3d(accessor, ref position, circle.Radius);
                return;
            }

            if (curve is Ellipse ellipse)
            {
                WritePoint3d(accessor, ref position, ellipse.Center);
                WriteVector3d(accessor, ref position, ellipse.Normal);
                WriteVector3d(accessor, ref position, ellipse.MajorRadius);
                accessor.Write(position, ellipse.RadiusRatio); position += 8;
                return;
            }

            if (curve is BCurve nurbs)
            {
                // Degree is counted as 4 bytes in CalculateCurveSize. Knots, control points and
                // weights each get their own count prefix, so their lengths can differ.
                accessor.Write(position, nurbs.Degree); position += 4;

                // NURBS data
                accessor.Write(position, (uint)nurbs.Knots.Count); position += 4;
                foreach (var knot in nurbs.Knots)
                {
                    accessor.Write(position, knot); position += 8;
                }

                accessor.Write(position, (uint)nurbs.ControlPoints.Count); position += 4;
                foreach (var point in nurbs.ControlPoints)
                {
                    WritePoint3d(accessor, ref position, point);
                }

                accessor.Write(position, (uint)nurbs.Weights.Count); position += 4;
                foreach (var weight in nurbs.Weights)
                {
                    accessor.Write(position, weight); position += 8;
                }
            }
        }

        /// <summary>
        /// Write a surface to buffer.
        /// </summary>
        private static void WriteSurface(MemoryMappedViewAccessor accessor, ref long position, Surface surface)
        {
            // A null surface gets only the Unknown tag, with no ranges.
            if (surface == null)
            {
                accessor.Write(position, (byte)SurfaceType.Unknown);
                position += 1;
                return;
            }

            SurfaceType type = GetSurfaceType(surface);
            accessor.Write(position, (byte)type); position += 1;

            // Write UV ranges
            WriteParamRange(accessor, ref position, surface.URange);
            // The U range is written before the V range.
            WriteParamRange(accessor, ref position, surface.VRange);

            if (surface is Plane plane)
            {
                WritePoint3d(accessor, ref position, plane.Origin);
                WriteVector3d(accessor, ref position, plane.Normal);
                WriteVector3d(accessor, ref position, plane.UAxis);
                return;
            }

            if (surface is Cone cone)
            {
                WritePoint3d(accessor, ref position, cone.Center);
                WriteVector3d(accessor, ref position, cone.Axis);
                WriteVector3d(accessor, ref position, cone.Radius);
                accessor.Write(position, cone.Angle); position += 8;
                accessor.Write(position, cone.Scale); position += 8;
                return;
            }

            if (surface is EllipticalCone econe)
            {
                WritePoint3d(accessor, ref position, econe.Center);
                WriteVector3d(accessor, ref position, econe.Axis);
                WriteVector3d(accessor, ref position, econe.MajorRadius);
                accessor.Write(position, econe.RadiusRatio); position += 8;
                accessor.Write(position, econe.Angle); position += 8;
                accessor.Write(position, econe.GenCoordScale); position += 8;
                return;
            }

            if (surface is Cylinder cyl)
            {
                WritePoint3d(accessor, ref position, cyl.Center);
                WriteVector3d(accessor, ref position, cyl.Axis);
                WriteVector3d(accessor, ref position, cyl.Radius);
                accessor.Write(position, cyl.GenCoordScale); position += 8;
                return;
            }

            if (surface is EllipticalCylinder ecyl)
            {
                WritePoint3d(accessor, ref position, ecyl.Center);
                WriteVector3d(accessor, ref position, ecyl.Axis);
                WriteVector3d(accessor, ref position, ecyl.MajorRadius);
                accessor.Write(position, ecyl.RadiusRatio); position += 8;
                accessor.Write(position, ecyl.GenCoordScale); position += 8;
                return;
            }

            if (surface is Torus torus)
            {
                WritePoint3d(accessor, ref position, torus.Center);
                WriteVector3d(accessor, ref position, torus.Axis);
                // Torus radii are plain doubles, unlike the vector radii of cone, cylinder and
                // sphere.
                accessor.Write(position, torus.MajorRadius); position += 8;
                accessor.Write(position, torus.MinorRadius); position += 8;
                WriteVector3d(accessor, ref position, torus.CoordAxis);
                // Lemon is a bool and takes one byte.
                accessor.Write(position, torus.Lemon); position += 1;
                return;
            }

            if (surface is Sphere sphere)
            {
                WritePoint3d(accessor, ref position, sphere.Center);
                WriteVector3d(accessor, ref position, sphere.Radius);
                WriteVector3d(accessor, ref position, sphere.Axis);
                return;
            }

            if (surface is BSurface nurbs)
            {
                accessor.Write(position, nurbs.UDegree); position += 4;
                accessor.Write(position, nurbs.VDegree); position += 4;

                // NURBS data
                int uMaxIndex = Math.Max(0, nurbs.UKnots.Count - nurbs.UDegree - 1);
                // Each derived index is knot count minus degree minus one, clamped at zero. For
                // example, 8 U knots of degree 3 give 4, while 3 knots of degree 3 give 0 rather
                // than -1.
                int vMaxIndex = Math.Max(0, nurbs.VKnots.Count - nurbs.VDegree - 1);

                accessor.Write(position, (uint)uMaxIndex); position += 4;
                accessor.Write(position, (uint)vMaxIndex); position += 4;

                accessor.Write(position, (uint)nurbs.UKnots.Count); position += 4;
                foreach (var uKnot in nurbs.UKnots)
                {
                    accessor.Write(position, uKnot); position += 8;
                }

                accessor.Write(position, (uint)nurbs.VKnots.Count); position += 4;
                foreach (var vKnot in nurbs.VKnots)
                {
                    accessor.Write(position, vKnot); position += 8;
                }

                // Control points are written without a count prefix, unlike the curve case and the
                // weights that follow.
                foreach (var point in nurbs.ControlPoints)
                {
                    WritePoint3d(accessor, ref position, point);
                }

                accessor.Write(position, (uint)nurbs.Weights.Count); position += 4;
                foreach (var weight in nurbs.Weights)
                {
                    accessor.Write(position, weight); position += 8;
                }
            }

            return;
        }

        /// <summary>
        /// Determine curve type from object.
        /// </summary>
        private static CurveType GetCurveType(Curve curve)
        {
            // The first matching check decides the tag.
            if (curve is Line) return CurveType.Line;
            if (curve is Circle) return CurveType.Circle;
            if (curve is Ellipse) return CurveType.Ellipse;
            if (curve is BCurve) return CurveType.BCurve;
            return CurveType.Unknown;
        }

        /// <summary>
        /// Determine surface type from object.
        /// </summary>
        private static SurfaceType GetSurfaceType(Surface surface)
        {
            // The first match wins, and EllipticalCone and EllipticalCylinder are tested before
            // Cone and Cylinder.
            if (surface is Plane) return SurfaceType.Plane;
            if (surface is EllipticalCone) return SurfaceType.EllipticalCone;
            if (surface is Cone) return SurfaceType.Cone;
            if (surface is EllipticalCylinder) return SurfaceType.EllipticalCylinder;
            if (surface is Cylinder) return SurfaceType.Cylinder;
            if (surface is Torus) return SurfaceType.Torus;
            if (surface is Sphere) return SurfaceType.Sphere;
            if (surface is BSurface) return SurfaceType.BSurface;
            return SurfaceType.Unknown;
        }

        /// <summary>
        /// Generate a unique memory-mapped file name for a body.
        /// </summary>
        public static string GetMemoryMappedFileName(Body body)
        {
            // Unlike the default name in SerializeToMemoryMappedFile, this one puts the body ID
            // before the GUID; it only builds the string and creates nothing.
            return $"BRepData_{body.ID}_{Guid.NewGuid():N}";
        }
    }
}
