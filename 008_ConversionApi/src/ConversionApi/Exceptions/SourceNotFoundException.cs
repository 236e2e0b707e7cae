namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents a failure in a SourceInfoReader like file not found.
    /// </summary>
    public class SourceNotFoundException : ValidationException
    {
        /// <inheritdoc />
        public SourceNotFoundException()
        {
        }

        /// <inheritdoc />
        public SourceNotFoundException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public SourceNotFoundException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
