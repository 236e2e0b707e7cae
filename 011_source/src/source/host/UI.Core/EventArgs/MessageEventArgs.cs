/*
 * Wraps one decoded message; the request handler raises it with the incoming request and again
 * with the reply.
 */
using Autodesk.DataExchange.UI.Messages.Interfaces;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	internal class MessageEventArgs : System.EventArgs
	{
        internal MessageEventArgs(IMessage message) 
        { 
            Message = message; 
        }

        internal IMessage Message { get; private set; }
    }
}
