using System;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Arguments that represent error messages sent from the server
    /// </summary>
    public class ErrorMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Message and inner exception are fixed when the object is built and cannot be changed
        /// afterwards.
        /// </summary>
        private string message;
        private Exception innerException;

        /// <summary>
        /// Constructs an ErrorMessageEventArgs with message and innerException set from the given exception 
        /// </summary>
        public ErrorMessageEventArgs(Exception innerException) : this(innerException.Message, innerException) { }

        /// <summary>
        /// Constructs an ErrorMessageEventArgs with the arguments pased in as properties
        /// </summary>
        public ErrorMessageEventArgs(string message) : this(message, null) { }

        /// <summary>
        /// Constructs an ErrorMessageEventArgs with the arguments pased in as properties
        /// </summary>
        public ErrorMessageEventArgs(string message, Exception innerException)
        {
            // Message may be null when it is constructed from a plain string. InnerException is
            // null for the string-only constructors.
            this.message = message;
            this.innerException = innerException;
        }
      
        public string Message
        {
            get { return message; }
        }

        public Exception InnerException
        {
            get { return this.innerException; }
        }
    }
}
