namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents an error in a SourceInfo structure.
    /// </summary>
    public class SourceInfoException : GeneralException
    {
        /// <inheritdoc />
        public SourceInfoException()
        {
        }

        /// <inheritdoc />
        public SourceInfoException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public SourceInfoException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
