namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to read-only properties failed by assinment.
    /// </summary>
    public class ReadOnlyPropertyException : ValidationException
    {
        /// <inheritdoc />
        public ReadOnlyPropertyException()
        {
        }

        /// <inheritdoc />
        public ReadOnlyPropertyException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public ReadOnlyPropertyException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
