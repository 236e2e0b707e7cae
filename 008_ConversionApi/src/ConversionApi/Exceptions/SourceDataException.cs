namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception that represents some kind of error in the source data describing some part or
    /// the overall structure of the model.
    /// </summary>
    public class SourceDataException : ValidationException
    {
        /// <inheritdoc />
        public SourceDataException()
        {
        }

        /// <inheritdoc />
        public SourceDataException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public SourceDataException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
