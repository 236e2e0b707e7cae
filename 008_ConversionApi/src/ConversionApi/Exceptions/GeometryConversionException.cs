namespace Autodesk.GeometryUtilities.ConversionAPI.Exceptions
{
    /// <summary>
    /// General exception for representing different issues that may arise
    /// during geometry transformation and convertions.
    /// </summary>
    public class GeometryConversionException : GeneralException
    {
        /// <inheritdoc />
        public GeometryConversionException()
        {
        }

        /// <inheritdoc />
        public GeometryConversionException(string message) : base(message)
        {
        }

        /// <inheritdoc />
        public GeometryConversionException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
