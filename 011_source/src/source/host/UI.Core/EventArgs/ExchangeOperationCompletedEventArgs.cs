using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
    /// <summary>
    /// Provides data for the <see cref="Core.ServiceRequestHandler.ExchangeOperationCompleted"/> event.
    /// </summary>
    public class ExchangeOperationCompletedEventArgs : System.EventArgs
    {
		/// <summary>
		/// Exchange operation completed event
		/// </summary>
		internal ExchangeOperationCompletedEventArgs(Enums.ExchangeOperationType operationType, bool succeeded)
        {
            // Both values are fixed at construction, and the private setters keep one subscriber
            // from changing them for the next.
            OperationType = operationType;
            Succeeded = succeeded;
        }

        /// <summary>
        /// Gets the exchange operation type (Export or Import) that finished.
        /// </summary>
        public Enums.ExchangeOperationType OperationType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the operation succeeded.
        /// True if successful; otherwise false.
        /// </summary>
        public bool Succeeded { get; private set; }
    }
}
