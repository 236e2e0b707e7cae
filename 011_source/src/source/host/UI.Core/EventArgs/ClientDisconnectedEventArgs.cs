/*
 * Empty payload raised when a socket connection's receive loop ends or the server closes it.
 */
using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	internal class ClientDisconnectedEventArgs : System.EventArgs
	{
		public ClientDisconnectedEventArgs() { }
    }
}
