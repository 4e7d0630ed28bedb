using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// A help link that shows or hides a box holding the child controls; the box starts hidden.
    /// The toggling is done by TogglePanel from common.js, which this assembly embeds.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    [ToolboxData("<{0}:HelpBox runat=server></{0}:HelpBox>")]
    public class HelpBox : WebControl
    {
        internal const string ScriptName = "Telerik.Cms.Web.UI.Resources.common.js";

        /// <summary>
        /// The tooltip of the help link.
        /// </summary>
        public string AlternateText
        {
            get { return (string)this.ViewState["AlternateText"] ?? String.Empty; }
            set { this.ViewState["AlternateText"] = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RegisterScript(this.Page);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderHelp(writer, this, this.CssClass, this.AlternateText);
        }

        internal static void RegisterScript(Page page)
        {
            if (page != null)
                page.ClientScript.RegisterClientScriptResource(typeof(HelpBox), ScriptName);
        }

        /// <summary>
        /// Writes the help link and, hidden, the box with the children of the given control.
        /// </summary>
        internal static void RenderHelp(HtmlTextWriter writer, Control owner, string cssClass, string alternateText)
        {
            string boxId = owner.ClientID + "_box";
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "TogglePanel('" + boxId + "'); return false;");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "helpLink");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, alternateText);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write("?");
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Id, boxId);
            if (!String.IsNullOrEmpty(cssClass))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            foreach (Control child in owner.Controls)
                child.RenderControl(writer);
            writer.RenderEndTag();
        }
    }
}
