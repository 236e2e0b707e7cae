/*
 * Reports whether the server is running together with its connection string; both are set once by
 * an assembly-internal constructor.
 */
using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	public class ServerStateChangedEventArgs : System.EventArgs
	{
		internal ServerStateChangedEventArgs(bool running, string connectionString)
		{
			IsRunning = running;
            ConnectionString = connectionString;
        }

		public bool IsRunning { get; private set; }

		public string ConnectionString { get; private set; }
    }
}
