namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of failure in a component that refers
    /// an object in <see cref="SourceSpec.Instances"/> by its value as an index into that array.
    /// </summary>
    public class InvalidInstanceSpecException : ValidationException
    {
        /// <inheritdoc />
        public InvalidInstanceSpecException()
        {
        }

        /// <inheritdoc />
        public InvalidInstanceSpecException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public InvalidInstanceSpecException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
