using System.Collections.Generic;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// TopologicalEntity is the base class for any boundary representation
    /// entity that belong to a <see cref="Body"/>.
    /// </summary>
    public class TopologicalEntity : Geometry
    {
        /// <summary>
        /// Gets or sets the <see cref="Body"/> that consist of current 
        /// <see cref="TopologicalEntity"/>.
        /// </summary>
        public Body Owner { get; internal set; }

        /// <summary>
        /// Gets the Id data of the <see cref="TopologicalEntity"/>.
        /// </summary>
        public HashSet<EntityIdData> IdData { get; } = [];

        /// <summary>
        /// The constructor is internal, so only this assembly can create entities.
        /// </summary>
        internal TopologicalEntity() { }

        /// <summary>
        /// Validate the entity.
        /// </summary>
        /// <exception cref="ValidateGeometryException">Validation failed.</exception>
        public override void Validate()
        {
            // Every entity, whatever its type, must belong to a Body to be valid.
            if (Owner == null)
                throw new ValidateGeometryException("Topological entity has no owning body.");
        }
    }
}
