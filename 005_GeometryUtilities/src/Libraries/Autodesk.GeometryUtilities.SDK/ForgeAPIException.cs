/*
 * Internal exception for Client failures such as a missing auth token, optionally wrapping
 * another.
 */
using System;

namespace Autodesk.GeometryUtilities.SDK
{
    class ForgeAPIException : Exception
    {
        internal ForgeAPIException(string message) : base(message)
        {
        }
        internal ForgeAPIException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
