// Stand-in for the exceptions of Autodesk's Data Exchange SDK (Autodesk.DataExchange.Exceptions) that 003, 011 and
// 004 throw or catch.
namespace Autodesk.DataExchange.Exceptions
{
    public class DataSyncException : Exception
    {
        public DataSyncException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>A call to the Data Exchange service that it answered with an error status.</summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class ExchangeOperationException : Exception
    {
        public ExchangeOperationException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public enum ValidationContext { Creation, GetLatest, LoadExchange }

    public class ValidationFailedException : Exception
    {
        public ValidationFailedException(string message, ValidationContext context) : base(message)
        {
            Context = context;
        }

        public ValidationContext Context { get; }
    }

    public class ViewableGenerationException : Exception
    {
        public ViewableGenerationException(string message) : base(message) { }
    }

    public class InvalidMessageTypeException : Exception
    {
        public InvalidMessageTypeException(string message) : base(message) { }
    }

    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class PermissionDeniedException : Exception
    {
        public PermissionDeniedException(string message) : base(message) { }
    }

    public class ExchangeAlreadyDeletedException : Exception
    {
        public ExchangeAlreadyDeletedException(string message) : base(message) { }
    }

    public class PortInUseException : Exception
    {
        public PortInUseException(string message) : base(message) { }
    }
}
