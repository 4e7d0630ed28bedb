/*
 * Carries a message text and its MessageMode for an event; both are set once in the constructor
 * and exposed only through read-only properties.
 */
using System;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Carries a message and its kind.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        private string message;
        private MessageMode mode;

        public MessageEventArgs(string message, MessageMode mode)
        {
            this.message = message;
            this.mode = mode;
        }

        public string Message
        {
            get { return this.message; }
        }

        public MessageMode Mode
        {
            get { return this.mode; }
        }
    }
}
