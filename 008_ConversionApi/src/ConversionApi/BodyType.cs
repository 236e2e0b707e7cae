namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Represents the different types of bodies available for geometry conversion and 
    /// manipulation. This enum defines how geometric entities are structured and processed 
    /// within the conversion framework.
    /// </summary>
    public enum BodyType
    {
        /// <summary>
        /// Represents a Boundary Representation (B-Rep) body type.
        /// B-Rep bodies are defined by their boundaries, typically consisting of surfaces,
        /// edges, and vertices. This representation is commonly used for complex CAD models
        /// that require precise geometric definitions.
        /// </summary>
        BRep,
        
        /// <summary>
        /// Represents a mesh-based body type.
        /// Mesh bodies are composed of connected vertices, edges, and faces to approximate 
        /// the shape of a geometric object. This representation is useful for visualization
        /// and certain types of analysis where computational efficiency is prioritized.
        /// </summary>
        Mesh,
        
        /// <summary>
        /// Represents any other non-standard body type not categorized as BRep or Mesh.
        /// This category accommodates specialized geometric representations or custom 
        /// implementations that don't fit into the standard categories.
        /// </summary>
        Other
    }
}
