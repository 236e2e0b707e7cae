using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    /// <summary> Base of the exceptions that this API throws. </summary>
    public class GeneralException : Exception
    {
        public GeneralException()
        {
        }

        public GeneralException(string message) : base(message)
        {
        }

        public GeneralException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
