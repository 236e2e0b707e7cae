using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// Represents a Shell which is collection of connected <see cref="Face"/>.
    /// Shell is part of a <see cref="Lump"/> and contains list of <see cref="Face"/>.
    /// </summary>
    public class Shell : TopologicalEntity
    {
        /// <summary>
        /// Gets the list of <see cref="Face"/> owned by this Shell.
        /// </summary>
        public TopologyCollection<Face> Faces { get; } = new TopologyCollection<Face>();

        /// <summary>
        /// Constructor.
        /// </summary>
        internal Shell() { }

        /// <summary>
        /// Add a <see cref="Face"/> to the <see cref="Shell"/>.
        /// A shell can have any number of <see cref="Face"/>.
        /// </summary>
        /// <param name="surface">The <see cref="Surface"/> consists of the <see cref="Face"/>.</param>
        /// <param name="reversed">Define whether the <see cref="Face"/> is reversed.</param>
        /// <returns>Added Face.</returns>
        public Face AddFace(PrimitivesAPI.Surface surface, bool reversed)
        {
            // The face takes the shell's current Owner. If the shell has no owner yet, the face's
            // Owner is null and it will fail Validate.
            var face = new Face(surface, reversed) { Owner = Owner };
            Faces.Add(face);
            return face;
        }

        /// <summary>
        /// Validate the Shell.
        /// </summary>
        /// <exception cref="ValidateGeometryException">Validation failed.</exception>
        public override void Validate()
        {
            // Ownership is checked before contents, so a shell with no owner fails on that first.
            base.Validate();
            // An empty shell is invalid, even when it has an owner.
            if (Faces.Count == 0)
                throw new ValidateGeometryException("Shell must contain at least one face.");
            foreach (var face in Faces)
                face.Validate();
        }
    }
}
