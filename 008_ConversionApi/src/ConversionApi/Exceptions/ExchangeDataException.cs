namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of error whose root cause
    /// is the tessellation parameters or the queue sizing.
    /// </summary>
    public class ExchangeDataException : ValidationException
    {
        /// <inheritdoc />
        public ExchangeDataException()
        {
        }

        /// <inheritdoc />
        public ExchangeDataException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public ExchangeDataException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
