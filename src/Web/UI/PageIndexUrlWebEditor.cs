/*
 * Variant of the page picker whose Value packs the selected page ID and its URL into one string,
 * separated by a semicolon.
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
    public class PageIndexUrlWebEditor : CmsUrlWebEditor
    {
        public override string Value
        {
            get
            {
                Guid targetPageID = System.Guid.Empty;
                string targetPageUrl = string.Empty;

                if (this.Container.Tree.SelectedNode != null)
                {
                    targetPageID = new Guid(((ControlItem)this.Container.Tree.SelectedNode).Value);
                }

                if (targetPageID != System.Guid.Empty)
                {
                    CmsManager mgr = new CmsManager();
                    targetPageUrl = GetPageDefaultURL((ICmsPage)mgr.GetPage(targetPageID));
                }

                // Example: with nothing selected, or with the root selected, the result is
                // 00000000-0000-0000-0000-000000000000; followed by an empty URL part.
                return targetPageID + ";" + targetPageUrl;
            }

        }

        /// <summary>
        /// Public wrapper for the protected EnsureChildControls. Value here does not build the tree
        /// itself, so callers run this first.
        /// </summary>
        public void EnsureChildControlsMock()
        {
            this.EnsureChildControls();
        }

        protected override string GetPageDefaultURL(ICmsPage page)
        {
            // Unlike the base method, external pages also return their default URL, and a null
            // page gives an empty string.
            return page != null ? page.DefaultUrl.Url : string.Empty;
        }

    }
}
