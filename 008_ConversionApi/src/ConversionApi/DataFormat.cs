namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// An enum that represents the data format types in the exchange api workflow. For now
    /// <see cref="Unknown"/>, <see cref="OBJ"/>, <see cref="SVF"/>, <see cref="TTMESH"/>, <see cref="STEP"/>,
    /// <see cref="SMB"/>, <see cref="IFC"/>, <see cref="MULTI"/>, <see cref="BRep"/> and <see cref="Mesh"/> are only supported.
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Represents a data format that is not defined in this enum.
        /// </summary>
        Unknown,

        /// <summary>
        /// Represents IFC based source format.
        /// </summary>
        IFC,

        /// <summary>
        /// Represents a MultiSourceSpec format.
        /// </summary>
        MULTI,

        /// <summary>
        /// Represents OBJ (Geometry Definition File) based source format.
        /// </summary>
        OBJ,

        /// <summary>
        /// Represents SMB (Autodesk internal Alias ACIS based) based source format.
        /// </summary>
        SMB,

        /// <summary>
        /// Represents STEP (ISO 10303) based source format.
        /// </summary>
        STEP,

        /// <summary>
        /// Represents SVF (Autodesk viewable) based source format.
        /// </summary>
        SVF,

        /// <summary>
        /// Represents TTMESH based source format.
        /// </summary>
        TTMESH,

        /// <summary>
        /// Represents Boundary Representation (B-Rep) geometry data format.
        /// </summary>
        BRep,

        /// <summary>
        /// Represents 3D mesh geometry data format.
        /// </summary>
        Mesh,
    }
}
