/*
 * Serves as a Revit failure preprocessor that strips warnings from a transaction while recording
 * their text, then reports them to the connector UI as notifications. PreprocessFailures runs
 * during Revit's failure processing and fills the warnings list. NotifyWarningsToConnector must be
 * called afterwards to send them, with identical messages merged and counted.
 */
using Autodesk.DataExchange.Core.Enums;
using Autodesk.Revit.DB;
using RevitConnector.UI;
using System.Collections.Generic;
using System.Linq;

namespace RevitConnector.RevitAPI.Models
{
    internal class SuppressWarningsTransaction : IFailuresPreprocessor
    {
        /// <summary>
        /// Grows with every warning this instance sees and is not emptied by either method.
        /// </summary>
        private List<string> warnings = new List<string>();

        internal SuppressWarningsTransaction(IConnectorUiManager connectorUiManager)
        {
            ConnectorUiManager = connectorUiManager;
        }

        internal IConnectorUiManager ConnectorUiManager { get; }

        /// <summary>
        /// Only warnings are recorded and deleted. Errors are left in place, and returning Continue
        /// lets Revit go on handling them.
        /// </summary>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (var failure in failuresAccessor.GetFailureMessages())
            {
                if (failure.GetSeverity() == FailureSeverity.Warning)
                {
                    var msg = "Revit Warning: " + failure.GetDescriptionText();
                    warnings.Add(msg);
                    failuresAccessor.DeleteWarning(failure);
                }
            }

            return FailureProcessingResult.Continue;
        }

        public void NotifyWarningsToConnector()
        {
            try
            {
                if (warnings.Count == 0)
                {
                    return;
                }

                // Groups identical texts; for example, three copies of "Revit Warning: X" become
                // one entry with count 3, which is sent as "Revit Warning: X(3)".
                Dictionary<string, int> result = warnings
                    .GroupBy(n => n)
                    .ToDictionary(n => n.Key, nn => nn.Count());

                foreach (var res in result)
                {
                    if (res.Value == 1)
                    {
                        // Both branches pass the same 5 * 1000 value as the duration argument. The
                        // null-conditional call skips sending when no UI manager was supplied.
                        ConnectorUiManager?.SendNotification(res.Key, NotificationType.Transient, 5 * 1000);
                    }
                    else
                    {
                        ConnectorUiManager?.SendNotification(res.Key + "(" + res.Value + ")", NotificationType.Transient, 5 * 1000);
                    }
                }

            }
            catch (System.Exception e)
            {
                // Any failure while grouping or sending is logged and swallowed, so the caller
                // never sees it.
                PluginEntry.Logger?.Error(e);
            }
        }


    }
}
