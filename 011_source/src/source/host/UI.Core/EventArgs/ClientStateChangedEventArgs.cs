/*
 * Holds a client's connected flag, set once by an assembly-internal constructor.
 */
using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	public class ClientStateChangedEventArgs : System.EventArgs
	{
		internal ClientStateChangedEventArgs(bool connected)
		{
            IsConnected = connected;
        }

		public bool IsConnected { get; private set; }
    }
}
