namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// An enum of return codes processed by the exchange library to optimize the
    /// logging process.
    /// </summary>
    public enum ConversionStatus
    {
        /// <summary>
        /// Represents a coversion operation that has been done successfully.
        /// </summary>
        Succeeded,

        /// <summary>
        /// Represents a coversion operation that was failed.
        /// </summary>
        Failed,

        /// <summary>
        /// Represents a functionality that is not allready implemented in the api.
        /// </summary>
        Unimplemented
    }
}
