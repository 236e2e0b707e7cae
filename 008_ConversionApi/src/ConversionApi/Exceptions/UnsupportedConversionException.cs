namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to unsupported conversions in the exchange library.
    /// </summary>
    public class UnsupportedConversionException : ValidationException
    {
        /// <inheritdoc />
        public UnsupportedConversionException()
        {
        }

        /// <inheritdoc />
        public UnsupportedConversionException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public UnsupportedConversionException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
