namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to validations in the exchange api objects system.
    /// </summary>
    public class ValidationException : GeneralException
    {
        /// <inheritdoc />
        public ValidationException()
        {
        }

        /// <inheritdoc />
        public ValidationException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public ValidationException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
