namespace Autodesk.GeometryUtilities.DX
{
    using System;

    /// <summary>
    /// Indicates a condition occurred that the library cannot handle.
    /// </summary>
    public class GeneralException : Exception
    {
        /// <summary>
        /// Root of the library's exception hierarchy. ClientFactory rethrows these unchanged and
        /// wraps any other exception in InternalException.
        /// </summary>
        public GeneralException() { }
        public GeneralException(string message) : base(message) { }
        public GeneralException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Indicates a condition triggered by user input.
    /// </summary>
    public class ClientException : GeneralException
    {
        /// <summary>
        /// Base for errors caused by caller input; catching it also catches
        /// DataFormatNotSupportedException and ExchangeException.
        /// </summary>
        public ClientException() { }

        public ClientException(string message) : base(message) { }

        public ClientException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Exception thrown when the user attempts to upload or download an unsupported format.
    /// </summary>
    public class DataFormatNotSupportedException : ClientException
    {
        public DataFormatNotSupportedException() { }

        public DataFormatNotSupportedException(string message) : base(message) { }

        public DataFormatNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Represents an error reported by the Exchange service.
    /// </summary>
    public class ExchangeException : ClientException
    {
        public ExchangeException() { }

        public ExchangeException(string message) : base(message) { }

        public ExchangeException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Indicates a there is something wrong with the client library's state. Not caused by the user.
    /// </summary>
    public class InternalException : GeneralException
    {
        /// <summary>
        /// Sibling of ClientException under GeneralException, so a catch of ClientException does
        /// not catch this or ConfigException.
        /// </summary>
        public InternalException() { }

        public InternalException(string message) : base(message) { }

        public InternalException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Indicates that there is something wrong with the client's configuration.
    /// </summary>
    public class ConfigException : InternalException
    {
        /// <summary>
        /// Subclass of InternalException, so handlers for internal errors also receive
        /// configuration errors.
        /// </summary>
        public ConfigException() { }

        public ConfigException(string message) : base(message) { }

        public ConfigException(string message, Exception innerException) : base(message, innerException) { }
    }
}
