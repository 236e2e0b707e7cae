namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of error in units definitions.
    /// </summary>
    public class UnitsException : ValidationException
    {
        /// <inheritdoc />
        public UnitsException()
        {
        }

        /// <inheritdoc />
        public UnitsException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public UnitsException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
