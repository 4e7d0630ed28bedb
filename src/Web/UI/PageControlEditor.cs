/*
 * Renders a borderless iframe named editor. When the control is bound to data holding at least one
 * ICmsPage, the frame points at the first page's default URL with cmspagemode=edit appended. The
 * returned count of 0 or 1 follows the CompositeDataBoundControl convention, and a rebuild without
 * binding leaves the frame without a src.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Telerik.Cms;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:PageControlEditor runat=server></{0}:PageControlEditor>")]
    public class PageControlEditor : CompositeDataBoundControl
    {
        private ICmsPage cmsPage;

        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            int upperBound = 0;
            this.cmsPage = null;

            if (dataSource != null)
            {
                System.Collections.IEnumerator e = dataSource.GetEnumerator();

                if (e.MoveNext())
                {
                    upperBound = 1;
                    this.cmsPage = (ICmsPage)e.Current;
                }
            }

            HtmlGenericControl frame = new HtmlGenericControl("iframe");
            frame.Attributes.Add("name", "editor");
            frame.Attributes.Add("frameBorder", "0");
            frame.ID = "editor";
            this.Controls.Add(frame);

            if (dataBinding && this.cmsPage != null)
            {
                // For a page whose DefaultUrl.Url is about.aspx, the src becomes
                // about.aspx?cmspagemode=edit, resolved from the application root.
                frame.Attributes.Add("src", this.ResolveUrl("~/" + this.cmsPage.DefaultUrl.Url + "?" + "cmspagemode" + "=edit"));
            }

            return upperBound;
        }
    }
}
