using System;
using System.Web.UI;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// A field label followed by a help link that shows or hides the child controls.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    [ToolboxData("<{0}:LabelHelpBox runat=server></{0}:LabelHelpBox>")]
    public class LabelHelpBox : FieldLabel
    {
        /// <summary>
        /// The CSS class of the help box.
        /// </summary>
        public string HelpBoxCssClass
        {
            get { return (string)this.ViewState["HelpBoxCssClass"] ?? String.Empty; }
            set { this.ViewState["HelpBoxCssClass"] = value; }
        }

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
            HelpBox.RegisterScript(this.Page);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderBeginTag(writer);
            this.RenderContents(writer);
            this.RenderEndTag(writer);
            HelpBox.RenderHelp(writer, this, this.HelpBoxCssClass, this.AlternateText);
        }
    }
}
