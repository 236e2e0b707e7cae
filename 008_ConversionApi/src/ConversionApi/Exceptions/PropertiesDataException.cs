namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of error in properties data, expressed in <see cref="PropDbRecord"/>.
    /// </summary>
    public class PropertiesDataException : ValidationException
    {
        /// <inheritdoc />
        public PropertiesDataException()
        {
        }

        /// <inheritdoc />
        public PropertiesDataException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public PropertiesDataException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
