namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents a failed count operation on some container.
    /// </summary>
    public class BodyCountException : SourceInfoException
    {
        /// <inheritdoc />
        public BodyCountException()
        {
        }

        /// <inheritdoc />
        public BodyCountException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public BodyCountException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
