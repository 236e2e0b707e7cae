namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents a cycle in the processing queues.
    /// </summary>
    public class CircularReferenceException : ValidationException
    {
        /// <inheritdoc />
        public CircularReferenceException()
        {
        }

        /// <inheritdoc />
        public CircularReferenceException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public CircularReferenceException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
