/*
 * Page picker for CmsHyperlink.TargetCmsPageID. Value returns the selected node's page ID string,
 * or the empty GUID string when nothing is selected, instead of a URL.
 */
using System;

using System.Resources;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;

using Telerik.Web.UI;
using Telerik.Cms.Web;
using Telerik.Cms;
namespace Telerik.Cms.Web.UI
{
    public class CmsHyperLinkUrlWebEditor : CmsUrlWebEditor
    {
        public override string Value
        {
            get
            {
                if (this.Container.Tree.SelectedNode != null)
                {
                    return ((ControlItem)this.Container.Tree.SelectedNode).Value;
                }
                return Guid.Empty.ToString();
            }
        }
    }
}
