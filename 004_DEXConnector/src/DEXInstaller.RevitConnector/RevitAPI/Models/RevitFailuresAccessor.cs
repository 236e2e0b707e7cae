/*
 * Adapts a native Revit FailuresAccessor in two directions. Failure messages come out wrapped as
 * RevitFailureMessageAccessor, and a warning is deleted by unwrapping the given message back to
 * its native form before passing it to Revit.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitFailuresAccessor : IRevitFailuresAccessor
    {
        private readonly FailuresAccessor _failuresAccessor;

        public RevitFailuresAccessor(FailuresAccessor failuresAccessor)
        {
            _failuresAccessor = failuresAccessor;
        }
        /// <summary>
        /// Builds a fresh list of new wrappers on every call, so wrappers from two calls are
        /// different objects around the same messages.
        /// </summary>
        public IList<IRevitFailureMessageAccessor> GetFailureMessages()
        {
            return _failuresAccessor.GetFailureMessages().Select(msg => (IRevitFailureMessageAccessor)new RevitFailureMessageAccessor(msg)).ToList();
        }

        /// <summary>
        /// The message must wrap a native FailureMessageAccessor, or the cast inside
        /// GetNativeElement throws before Revit is reached.
        /// </summary>
        public void DeleteWarning(IRevitFailureMessageAccessor message)
        {
            var nativeMsg = message.GetNativeElement<FailureMessageAccessor>();
            _failuresAccessor.DeleteWarning(nativeMsg);
        }

        public T GetNativeElement<T>()
        {
            return(T)(object) _failuresAccessor;
        }
    }
}
