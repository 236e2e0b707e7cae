using System;
using System.Collections.Generic;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.MeshAPI
{
    /// <summary> In-memory polygon mesh: a list of vertices and faces whose corners index them. </summary>
    public class Mesh : Geometry
    {
        private string _id = Guid.NewGuid().ToString();

        /// <summary> Identifier of the mesh; a new one is made when set to null or empty. </summary>
        public string ID
        {
            get => _id;
            set => _id = string.IsNullOrWhiteSpace(value) ? Guid.NewGuid().ToString() : value;
        }

        /// <summary> Colour of the whole mesh, or null. </summary>
        public Color MeshColor { get; set; }

        /// <summary> Whether colour information is wanted in the output of a conversion. </summary>
        public bool WantOutputColorInfo { get; set; }

        public List<Vertex> Vertices { get; set; } = new List<Vertex>();

        public List<Face> Faces { get; set; } = new List<Face>();
    }

    /// <summary> Position of a mesh vertex. </summary>
    public class Vertex : Point3d
    {
        public Vertex(double x, double y, double z) : base(x, y, z)
        {
        }
    }

    /// <summary> Normal vector at a face corner. </summary>
    public class Normal : Vector3d
    {
        public Normal(double x, double y, double z) : base(x, y, z)
        {
        }
    }

    /// <summary> A polygon of the mesh: indices into <see cref="Mesh.Vertices"/>, optional normals (one a corner) and colour. </summary>
    public class Face
    {
        public List<int> Corners { get; set; } = new List<int>();

        public List<Normal> Normals { get; set; } = new List<Normal>();

        /// <summary> Colour of this face, or null. </summary>
        public Color FaceColor { get; set; }
    }
}
