/*
 * Empty payload raised by the transport server after it accepts a websocket client.
 */
using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	internal class ClientConnectedEventArgs : System.EventArgs
	{
		public ClientConnectedEventArgs() { }
    }
}
