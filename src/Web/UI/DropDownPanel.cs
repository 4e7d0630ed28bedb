/*
 * Renders a div holding a title link and a content div with the child controls. The link's click
 * calls TogglePanel with the content div's ID. That script is registered through
 * HelpBox.RegisterScript during PreRender, so the panel depends on the same embedded script as the
 * help boxes.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// A panel with a title link that shows or hides its child controls in the browser.
    /// Collapsed (the default) sets whether they start hidden.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    [ToolboxData("<{0}:DropDownPanel runat=server></{0}:DropDownPanel>")]
    public class DropDownPanel : WebControl
    {
        public DropDownPanel()
            : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>
        /// The title.
        /// </summary>
        public string Text
        {
            get { return (string)this.ViewState["Text"] ?? String.Empty; }
            set { this.ViewState["Text"] = value; }
        }

        public bool Collapsed
        {
            // When never set, Collapsed reads as true, so the content div is written with
            // display:none and starts hidden.
            get { return (bool)(this.ViewState["Collapsed"] ?? true); }
            set { this.ViewState["Collapsed"] = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            HelpBox.RegisterScript(this.Page);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Derived from ClientID, e.g. "ctl00_panel" gives "ctl00_panel_content". The same
            // string goes into the onclick call and the content div's id, so each link toggles
            // only its own panel.
            string contentId = this.ClientID + "_content";
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            // Returning false keeps the browser from following the "#" link.
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "TogglePanel('" + contentId + "'); return false;");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ddpTitle");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(HttpUtility.HtmlEncode(this.Text));
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Id, contentId);
            if (this.Collapsed)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderChildren(writer);
            writer.RenderEndTag();
        }
    }
}
