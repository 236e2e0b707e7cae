namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents a failed body information query operation of some container.
    /// </summary>
    public class BodyInfoException : SourceInfoException
    {
        /// <inheritdoc />
        public BodyInfoException()
        {
        }

        /// <inheritdoc />
        public BodyInfoException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public BodyInfoException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
