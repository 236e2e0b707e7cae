using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    #region Lump

    /// <summary>
    /// Represents a lump in BRep topology.
    /// </summary>
    public class Lump : TopologicalEntity
    {
        #region Properties

        /// <summary>
        /// Gets the shells in this lump.
        /// </summary>
        public TopologyCollection<Shell> Shells { get; } = new TopologyCollection<Shell>();

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Lump"/> class.
        /// </summary>
        internal Lump() { }

        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Adds a shell to this lump.
        /// </summary>
        /// <returns>The created shell.</returns>
        public Shell AddShell()
        {
            // The new shell copies the lump's current Owner. Later changes to the lump's Owner do
            // not reach shells already added.
            var shell = new Shell();
            shell.Owner = Owner;
            Shells.Add(shell);
            return shell;
        }

        /// <summary>
        /// Validates the lump structure.
        /// </summary>
        public override void Validate()
        {
            // A lump needs at least one shell. Each shell is then validated in order, and the
            // first failure stops the walk.
            base.Validate();
            if (Shells.Count == 0)
                throw new ValidateGeometryException("Lump must contain at least one shell.");

            foreach (var shell in Shells)
                shell.Validate();
        }

        #endregion // Public Methods
    }

    #endregion
}
