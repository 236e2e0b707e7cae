/*
 * Defines an exception hierarchy rooted at GeneralException, which derives from Exception, so
 * callers can catch every library error with one handler or pick a specific kind. Each subclass
 * only forwards the three standard constructor forms to its base and adds no state of its own.
 */
namespace Autodesk.NativeInterop
{
    public class GeneralException : Exception
    {
        public GeneralException() { }
        public GeneralException(string message) : base(message) { }
        public GeneralException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Thrown by the source checks in Utilities when a source list or path is empty, unreadable, or
    /// of unknown or mixed format.
    /// </summary>
    public class ValidationException : GeneralException
    {
        public ValidationException() { }
        public ValidationException(string message) : base(message) { }
        public ValidationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class TranslationException : GeneralException
    {
        public TranslationException() { }
        public TranslationException(string message) : base(message) { }
        public TranslationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class JSONSerializeException : GeneralException
    {
        public JSONSerializeException() { }
        public JSONSerializeException(string message) : base(message) { }
        public JSONSerializeException(string message, Exception innerException) : base(message, innerException) { }
    }
    public class ToolkitException : GeneralException
    {
        public ToolkitException() { }
        public ToolkitException(string message) : base(message) { }
        public ToolkitException(string message, Exception innerException) : base(message, innerException) { }
    }
}
