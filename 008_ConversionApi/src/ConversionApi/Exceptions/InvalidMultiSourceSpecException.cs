namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of error in a MultiSourceSpec, like empty array,
    /// dupicate source specs, and SourceSpec misplaced. This exception usually occurs in setup the writer
    /// because the <see cref="Data.MultiSourceData.SpecOfSpec"/>.
    /// </summary>
    public class InvalidMultiSourceSpecException : ValidationException
    {
        /// <inheritdoc />
        public InvalidMultiSourceSpecException()
        {
        }

        /// <inheritdoc />
        public InvalidMultiSourceSpecException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public InvalidMultiSourceSpecException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
