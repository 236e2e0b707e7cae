using System;

namespace Autodesk.GeometryUtilities.MeshAPI
{
    /// <summary> Thrown when a mesh cannot be made, read or written. </summary>
    public class MeshException : Exception
    {
        public MeshException(string message) : base(message)
        {
        }

        public MeshException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
