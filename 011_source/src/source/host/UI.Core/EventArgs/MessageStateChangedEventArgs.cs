/*
 * Pairs a message text with its state; both are fixed at construction, and unlike its siblings
 * this constructor is public.
 */
namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	public class MessageStateChangedEventArgs : System.EventArgs
    {
        public MessageStateChangedEventArgs(string message, Enums.MessageState state)
        {
            Message = message;
            State = state;
        }

        public string Message { get; private set; }
        public Enums.MessageState State { get; private set; }
    }
}
