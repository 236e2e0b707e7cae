namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of error in conversion data.
    /// </summary>
    public class ConversionDataException : ValidationException
    {
        /// <inheritdoc />
        public ConversionDataException()
        {
        }

        /// <inheritdoc />
        public ConversionDataException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public ConversionDataException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
