/*
 * Message and Mode are kept in view state, so a message set by GenericContainer.ShowMessage or by
 * other code survives postbacks until it is changed. Rendering reads both to pick the div's class
 * and its encoded text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Shows a message in a div whose class is the CssClass followed by the mode name
    /// (e.g. "Error"). Nothing is rendered while the message is empty.
    /// </summary>
    [ToolboxData("<{0}:MessageControl runat=server></{0}:MessageControl>")]
    public class MessageControl : WebControl
    {
        public MessageControl()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string Message
        {
            get { return (string)this.ViewState["Message"] ?? String.Empty; }
            set { this.ViewState["Message"] = value; }
        }

        public MessageMode Mode
        {
            get
            {
                object mode = this.ViewState["Mode"];
                // An unset mode reads as None, so the class then gets "None" appended.
                return mode == null ? MessageMode.None : (MessageMode)mode;
            }
            set { this.ViewState["Mode"] = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Message.Length > 0)
            {
                base.Render(writer);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string cssClass = this.CssClass;
            // With CssClass "msg" and mode Error the div gets class "msg Error"; with an empty
            // CssClass it gets just "Error".
            this.CssClass = String.IsNullOrEmpty(cssClass) ? this.Mode.ToString() : cssClass + " " + this.Mode;
            base.AddAttributesToRender(writer);
            // Restoring the original CssClass keeps the mode name from piling up in view state on
            // later renders.
            this.CssClass = cssClass;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(this.Message));
        }
    }
}
