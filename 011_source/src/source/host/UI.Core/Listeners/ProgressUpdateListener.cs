using Autodesk.DataExchange.ProgressManager.Interfaces;
using Autodesk.DataExchange.UI.Core.Interfaces;
using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	/// <summary>
	/// Listener for the progress update step from the Connector
	/// </summary>
    public class ProgressUpdateListener : IProgressUpdateListener
    {
        private readonly IInteropBridge interopBridge;
        /// <summary>
        /// Creates an instance of the progress update listener
		/// </summary>
        /// <param name="interopBridge"> Service layer for the bridge</param>
        public ProgressUpdateListener(IInteropBridge interopBridge)
        {
            // Rejecting null here means OnProgressUpdate needs no check of its own.
            this.interopBridge = interopBridge ?? throw new ArgumentNullException(nameof(interopBridge));
        }

        /// <summary>
		/// Triggers the listener
        /// </summary>
        /// <param name="stepId">A unique identifier of the step</param>
        /// <param name="percentage">Progress percentage</param>
        public void OnProgressUpdate(string stepId, double percentage)
        {
            // Forwarded unchanged; neither stepId nor percentage is validated or clamped.
            interopBridge.UpdateProgressStep(stepId, percentage);
		}
    }
}
