namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents a failure in the properties database SCHEMA.
    /// </summary>
    public class PropertyDefinitionException : ValidationException
    {
        /// <inheritdoc />
        public PropertyDefinitionException()
        {
        }

        /// <inheritdoc />
        public PropertyDefinitionException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public PropertyDefinitionException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
