namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception raised when the property ID is not contained in coresponding properties database.
    /// </summary>
    public class PropertyNotFoundException : ValidationException
    {
        /// <inheritdoc />
        public PropertyNotFoundException()
        {
        }

        /// <inheritdoc />
        public PropertyNotFoundException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public PropertyNotFoundException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
