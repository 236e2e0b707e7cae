/*
 * Wraps a native Revit failure message so callers see the wrapper's own severity enum and a plain
 * description string. The native object stays reachable through GetNativeElement, which
 * RevitFailuresAccessor.DeleteWarning uses to hand the message back to Revit.
 */
using System;
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitFailureMessageAccessor : IRevitFailureMessageAccessor
    {
        private readonly FailureMessageAccessor _failureMessageAccessor;

        public RevitFailureMessageAccessor(FailureMessageAccessor failureMessageAccessor)
        {
            _failureMessageAccessor = failureMessageAccessor;
        }

        public RevitFailureSeverity GetSeverity()
        {
            return MapToWrapperFailureSeverity(_failureMessageAccessor.GetSeverity());
        }

        /// <summary>
        /// Only Warning and Error have wrapper counterparts. Any other native severity throws
        /// ArgumentException, so GetSeverity fails rather than guessing.
        /// </summary>
        private static RevitFailureSeverity MapToWrapperFailureSeverity(FailureSeverity nativeSeverity)
        {
            switch (nativeSeverity)
            {
                case FailureSeverity.Warning:
                    return RevitFailureSeverity.Warning;
                case FailureSeverity.Error:
                    return RevitFailureSeverity.Error;
                default:
                    throw new ArgumentException($"Unsupported failure severity: {nativeSeverity}");
            }
        }
        public string GetDescriptionText()
        {
            return _failureMessageAccessor.GetDescriptionText();
        }

        /// <summary>
        /// Casting through object lets any T compile, but a T the wrapped object can't be cast to
        /// throws InvalidCastException at run time.
        /// </summary>
        public T GetNativeElement<T>()
        {
            return (T)(object) _failureMessageAccessor;
        }
    }
}
