namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to the download output folder.
    /// </summary>
    public class OutputDirectoryException : ValidationException
    {
        /// <inheritdoc />
        public OutputDirectoryException()
        {
        }

        /// <inheritdoc />
        public OutputDirectoryException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public OutputDirectoryException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
