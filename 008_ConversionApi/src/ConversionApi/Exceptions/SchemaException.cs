namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to the JSON schema processing of the exchange api objects.
    /// </summary>
    public class SchemaException : ValidationException
    {
        /// <inheritdoc />
        public SchemaException()
        {
        }

        /// <inheritdoc />
        public SchemaException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public SchemaException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
