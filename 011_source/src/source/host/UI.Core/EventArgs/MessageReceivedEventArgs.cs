/*
 * Carries the raw bytes of one received websocket message before deserialization; the array is
 * stored as given, not copied.
 */
using System;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
    internal class MessageReceivedEventArgs : System.EventArgs
    {
        private readonly byte[] message;
        internal MessageReceivedEventArgs(byte[] message)
        {
            this.message = message;
        }

        internal byte[] Message { get { return message; } }
    }
}
