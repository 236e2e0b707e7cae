/*
 * Internal exception with a message and an optional inner exception. Code outside the assembly can
 * catch it only as Exception.
 */
namespace Autodesk.GeometryUtilities.Internal
{
    using System;

    internal class GeometryConversionException : Exception
    {
        #region Construction
        internal GeometryConversionException(string message) : base(message)
        {
        }

        internal GeometryConversionException(string message, Exception inner) : base(message, inner)
        {
        }

        #endregion Construction
    }
}
