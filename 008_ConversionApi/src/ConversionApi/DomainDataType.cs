namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// An enum that represents the supported data types for AEC domain-specific properties
    /// stored in property databases. This enum specifies how different types of AEC data
    /// are serialized and classified within the property database system.
    /// 
    /// The enum is occasionally referenced in property database schemas or JSON definitions
    /// to identify specific AEC data formatting requirements.
    /// 
    /// This enumeration categorizes supported AEC domain-related type definitions and instances
    /// used within property databases. It enables the classification of AEC objects and metadata
    /// correctly in various workflows, including property database serialization, deserialization,
    /// and processing across JSON schemas and definitions.
    /// </summary>
    public enum DomainDataType
    {
        /// <summary>
        /// Represents an unknown or unspecified AEC domain data type.
        /// This value serves as a fallback for data types not yet defined or recognized
        /// in the exchange API workflow.
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// Represents AEC object metadata that may be present within a database instance.
        /// This data type captures object-specific metadata relevant to the AEC domain,
        /// as defined in the API property database schemas.
        /// </summary>
        AEC_OBJECT_DATA,

        /// <summary>
        /// Represents a GUID type not directly serving as the databaseID anchor.
        /// Captures global unique identifiers that are part of StandardAEC attributes and metadata.
        /// Facilitates relationships and distinguishes unique properties in addition to databaseIDs.
        /// </summary>
        AEC_GUID_TAG_DATA,

        /// <summary>
        /// Represents AEC category type data, serving as type definitions for the object metadata.
        /// Encapsulates the type information necessary to enable uniform metadata structure across
        /// the dataset, supporting consistency and interoperability.
        /// </summary>
        AEC_TYPE_OBJECT_DATA
    }
}
