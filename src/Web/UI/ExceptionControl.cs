/*
 * Displays an exception's message as HTML-encoded text inside the control's tag, and carries only
 * that message across postbacks through control state.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Renders the message of an exception.
    /// </summary>
    [
    	DefaultProperty("Text"), 
    	ToolboxData("<{0}:ExceptionControl runat=server></{0}:ExceptionControl>")
	]
    public class ExceptionControl : WebControl
    {
        private string message;
		private Exception exception;
        /// <summary>
        /// A null exception throws ArgumentNullException. The message is copied up front, so
        /// rendering reads only this field.
        /// </summary>
        public ExceptionControl(Exception e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            this.message = e.Message;
			this.exception = e;
        }
        
        /// <summary>
        /// Gets the <see cref="Exception"/>.
        /// </summary>
		public Exception Exception
		{
			get { return this.exception; }
		}

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(Object savedState)
        {
            object[] state = (object[])savedState; 
            // Overwrites the message with the one saved on the previous request. The Exception
            // property keeps whatever the constructor received, because it is not saved.
            message = (string)state[0];
        }
        
        protected override Object SaveControlState()
        {
            return new object[]{message};
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
			// The message is written as HTML-encoded text.
			output.WriteEncodedText(this.message);
        }
    }
}
