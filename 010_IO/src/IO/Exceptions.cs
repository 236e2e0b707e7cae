/*
 * Defines the exceptions raised by the JSON reading and writing code. GeneralException is the
 * root, and the parse, version and serialize failures each derive from it. The unknown-type
 * failure derives from the parse one, so a handler for GeneralException sees every case and a
 * handler for JSONParseException also sees unknown types. Each class only forwards the three usual
 * Exception constructors.
 */
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI
{
    namespace IO
    {
        /// <summary>
        /// General exception from this API.
        /// </summary>
        public class GeneralException : Exception
        {
            public GeneralException() : base()
            { }
            public GeneralException(string message) : base(message) 
            { }
            /// <summary>
            /// Keeps the original exception as InnerException; the geometry wrappers use this form
            /// so the underlying cast or lookup failure survives the rethrow.
            /// </summary>
            public GeneralException(string message, Exception innerException) : base(message, innerException) 
            { }
        }
        /// <summary>
        /// General parse exception from this API.
        /// </summary>
        public class JSONParseException : GeneralException
        {
            public JSONParseException() : base()
            { }
            public JSONParseException(string message) : base(message) 
            { }
            public JSONParseException(string message, Exception innerException) : base(message, innerException) 
            { }
        }
        /// <summary>
        /// Version related exception from this API.
        /// </summary>
        public class JSONVersionException : GeneralException
        {
            /// <summary>
            /// The geometry wrappers raise this when a change-set version is not one they accept;
            /// they throw it outside their try blocks, so it reaches callers as itself rather than
            /// as a parse error.
            /// </summary>
            public JSONVersionException() : base()
            { }
            public JSONVersionException(string message) : base(message)
            { }
            public JSONVersionException(string message, Exception innerException) : base(message, innerException)
            { }
        }
        /// <summary>
        /// Unknown type exception from this API.
        /// </summary>
        public class JSONUnknownTypeException : JSONParseException
        {
            public JSONUnknownTypeException() : base()
            { }
            public JSONUnknownTypeException(string message) : base(message) 
            { }
            public JSONUnknownTypeException(string message, Exception innerException) : base(message, innerException) 
            { }
        }
        /// <summary>
        /// Exception writing JSON from this API.
        /// </summary>
        public class JSONSerializeException : GeneralException
        {
            public JSONSerializeException() : base()
            { }
            public JSONSerializeException(string message) : base(message)
            { }
            public JSONSerializeException(string message, Exception innerException) : base(message, innerException)
            { }
        }
    }
}
