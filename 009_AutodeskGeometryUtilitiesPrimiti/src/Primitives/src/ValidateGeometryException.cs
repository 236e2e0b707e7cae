/*
 * An exception the primitives throw when a geometry check fails; its constructors pass arguments
 * to GeneralException.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    public class ValidateGeometryException : GeneralException
    {
        public ValidateGeometryException()
        {
        }

        public ValidateGeometryException(string message) : base(message)
        {
        }

        public ValidateGeometryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
