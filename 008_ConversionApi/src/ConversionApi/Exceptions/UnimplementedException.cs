namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to unimplemented features in the exchange library.
    /// </summary>
    public class UnimplementedException : ValidationException
    {
        /// <inheritdoc />
        public UnimplementedException()
        {
        }

        /// <inheritdoc />
        public UnimplementedException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public UnimplementedException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
