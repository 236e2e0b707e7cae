namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// An exception related to duplicates in <see cref="SourceSpec.Id"/>.
    /// </summary>
    public class DuplicateIdException : ValidationException
    {
        /// <inheritdoc />
        public DuplicateIdException()
        {
        }

        /// <inheritdoc />
        public DuplicateIdException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public DuplicateIdException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
