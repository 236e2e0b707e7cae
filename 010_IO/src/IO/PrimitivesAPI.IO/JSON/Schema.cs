namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON
{
    /// <summary>
    /// Enumeration for JSON schema version.
    /// </summary>
    public enum SchemaVersion
    {
        /// <summary>
        /// No values are assigned, so V1 is 0 and V2 is 1.
        /// </summary>
        V1,
        V2
    }
}
