namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// General exception that represents some kind of error.
    /// </summary>
    public class GeneralException : System.Exception
    {
        /// <inheritdoc />
        public GeneralException()
        {
        }

        /// <inheritdoc />
        public GeneralException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public GeneralException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
