using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// A label element for a form field. TargetID is the field's server ID, looked up in the
    /// naming containers around the label; when no such control exists it is written as given.
    /// </summary>
    [ToolboxData("<{0}:FieldLabel runat=server></{0}:FieldLabel>")]
    public class FieldLabel : WebControl, ITextControl
    {
        public FieldLabel()
            : base(HtmlTextWriterTag.Label)
        {
        }

        public string Text
        {
            get { return (string)this.ViewState["Text"] ?? String.Empty; }
            set { this.ViewState["Text"] = value; }
        }

        public string TargetID
        {
            get { return (string)this.ViewState["TargetID"] ?? String.Empty; }
            set { this.ViewState["TargetID"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (this.TargetID.Length > 0)
            {
                Control target = ControlHelper.FindControl(this, this.TargetID);
                writer.AddAttribute(HtmlTextWriterAttribute.For, target == null ? this.TargetID : target.ClientID);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(this.Text));
        }
    }
}
