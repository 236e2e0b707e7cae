namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents a failed style query operation of some container.
    /// </summary>
    public class StylesException : SourceInfoException
    {
        /// <inheritdoc />
        public StylesException()
        {
        }

        /// <inheritdoc />
        public StylesException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public StylesException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
