// Stand-in for Autodesk's Data Exchange SDK request, answer and result classes (Autodesk.DataExchange.Models),
// written from what 003, 011 and 004 read and set on them.
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Interface;

namespace Autodesk.DataExchange.Models
{
    /// <summary>An exchange as the service describes it.</summary>
    public class ExchangeDetails
    {
        public string ExchangeID { get; set; }
        public string CollectionID { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }
        public string FileUrn { get; set; }
        public string FileVersionUrn { get; set; }
        public string FolderUrn { get; set; }
        public string FolderPath { get; set; }
        public string ProjectUrn { get; set; }
        public string ProjectName { get; set; }
        public ProjectType ProjectType { get; set; }
        public string HubId { get; set; }
        public string HubRegion { get; set; }
        public string SchemaNamespace { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }

    public abstract class ExchangeCreateRequestBase
    {
        public IHostingProvider Host { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        public string FolderPath { get; set; }
        public string FileName { get; set; }
        public object Contract { get; set; }
    }

    /// <summary>Creates an exchange in a folder of a project of a hub.</summary>
    public class ExchangeCreateRequestACC : ExchangeCreateRequestBase
    {
        public string Region { get; set; }
        public string HubId { get; set; }
        public string ProjectId { get; set; }
        public ProjectType ProjectType { get; set; }
        public string ACCFolderURN { get; set; }
    }

    /// <summary>The result of an SDK call: a value, or the errors that kept it from coming.</summary>
    public class Response<T>
    {
        private readonly T value;

        public Response(T value)
        {
            this.value = value;
        }

        public Response(IError error)
        {
            Errors.Add(error);
        }

        public List<IError> Errors { get; } = new List<IError>();
        public bool IsFailed => Errors.Count > 0;
        public bool IsSuccess => !IsFailed;
        public T ValueOrDefault => value;
        public T Value => IsFailed ? throw new InvalidOperationException($"The call failed: {Errors[0].Message}") : value;

        /// <summary>Throws <see cref="OperationCanceledException"/> when the call failed because it was cancelled.</summary>
        public void ValidateResponseForOperationCanceled()
        {
            var cancelled = Errors.FirstOrDefault(e => e.Exception is OperationCanceledException);
            if (cancelled != null)
            {
                throw new OperationCanceledException(cancelled.Message, cancelled.Exception);
            }
        }
    }

    public class Error : IError
    {
        public Error(string message, Exception exception = null)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }
}

namespace Autodesk.DataExchange.Models.Components
{
    /// <summary>
    /// Placement of an element: a 4×4 matrix whose rows 1-3 hold the X, Y and Z axes and whose column 4 holds the
    /// translation (M14, M24, M34).
    /// </summary>
    public class Transformation
    {
        public Matrix Matrix { get; set; } = new Matrix();
    }

    public class Matrix
    {
        public double M11 { get; set; } = 1;
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; } = 1;
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; } = 1;
        public double M34 { get; set; }
        public double M41 { get; set; }
        public double M42 { get; set; }
        public double M43 { get; set; }
        public double M44 { get; set; } = 1;
    }
}
