/*
 * Builds connector SDK defaults and turns on FDX logging only when the user-scope environment
 * variable RevitFDXLogs is set to yes. The other two properties start unset and are filled through
 * their setters.
 */
using Autodesk.DataExchange;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.TestHarness;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RevitConnector
{
    /// <summary>
    /// Used for Forge default settings
    /// </summary>
    public class ConnectorDefaults : SDKOptionsDefaultSetup
    {
        public bool EnableFDXLogging { get; private set; }

        public IConnectorAPI ConnectorAPI { get; set; }

        internal RevitProgressReporter ProgressReporter { get; set; }

        public ConnectorDefaults()
        {
            // Start with working default, then check for user settings
            IDictionary envKey =
                        Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            // Only user-level variables are read, so a machine or process variable named
            // RevitFDXLogs has no effect here.
            if (envKey.Contains("RevitFDXLogs"))
            {

                // Lowercasing makes "Yes" or "YES" match as well. Any other value, or a null one,
                // leaves logging off.
                string fdxLog = envKey["RevitFDXLogs"]?.ToString().ToLower();

                if (fdxLog == "yes")
                {
                    EnableFDXLogging = true;
                }
            }
        }
    }
}
