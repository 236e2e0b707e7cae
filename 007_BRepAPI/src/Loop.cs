using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    #region Loop

    /// <summary>
    /// Represents a loop in BRep topology.
    /// </summary>
    public class Loop : TopologicalEntity
    {
        #region Properties

        /// <summary>
        /// Gets the co-edges that make up this loop.
        /// </summary>
        public TopologyCollection<CoEdge> CoEdges { get; } = new TopologyCollection<CoEdge>();

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Loop"/> class.
        /// </summary>
        internal Loop() { }

        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Adds a co-edge to this loop.
        /// </summary>
        /// <param name="edge">The edge to add.</param>
        /// <param name="reversed">Whether the edge is reversed in this loop.</param>
        /// <returns>The created co-edge.</returns>
        public CoEdge AddCoEdge(Edge edge, bool reversed)
        {
            // The coedge takes the loop's Owner at the time of this call. Changing the loop's
            // Owner later does not update coedges already added.
            var coEdge = new CoEdge(edge, reversed);
            coEdge.Owner = Owner;
            CoEdges.Add(coEdge);
            return coEdge;
        }


        /// <summary>
        /// Validates the loop structure.
        /// </summary>
        public override void Validate()
        {
            // A loop with no coedges is invalid. Base checks run first, then the coedges in order,
            // and the first failure stops validation.
            base.Validate();
            if (CoEdges.Count == 0)
                throw new ValidateGeometryException("Loop must contain at least one coedge.");

            foreach (var coEdge in CoEdges)
                coEdge.Validate();
        }

        #endregion // Public Methods
    }

    #endregion
}
