/*
 * Hyperlink control that can target a CMS page by ID and writes its anchor markup by hand.
 * TargetCmsPageID is kept in view state and picked with CmsHyperLinkUrlWebEditor. Render looks the
 * page up through CmsManager to get its URL, and falls back to NavigateUrl when the ID is the
 * empty GUID.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

using Telerik.Cms.Web;
using Telerik.Web.UI;


namespace Telerik.Cms.Web.UI
{
	[ToolboxData("<{0}:CmsHyperlink runat=server></{0}:CmsHyperlink>")]
	[DefaultPropertyAttribute("Text")]
	public class CmsHyperlink : System.Web.UI.WebControls.HyperLink
	{
        [Category("Navigation")]
        [WebEditorAttribute("Telerik.Cms.Web.UI.CmsHyperLinkUrlWebEditor, Telerik.Cms")]
        public String TargetCmsPageID
        {
            get
            {
                // An unset value gives the empty GUID string, which Render reads as no target
                // page.
                object targetPageUrl = ViewState["TargetCmsPageID"];
                if (targetPageUrl != null)
                {
                    return targetPageUrl.ToString();
                }
                return Guid.Empty.ToString();
            }
            set
            {
                ViewState["TargetCmsPageID"] = value;
            }
        }

		/// <summary>
		/// A page ID wins over NavigateUrl; with neither the anchor gets no href at all.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
            System.Web.UI.WebControls.HyperLink ctrl = this as System.Web.UI.WebControls.HyperLink;

			writer.Write("<a");
			// TargetCmsPageID must parse as a GUID; the Guid constructor throws FormatException
			// otherwise.
			if (!String.IsNullOrEmpty(ctrl.NavigateUrl) || new Guid(this.TargetCmsPageID) != Guid.Empty)
			{
                Guid id = new Guid(this.TargetCmsPageID);
                if (id != Guid.Empty)
                {
                    CmsManager mgr = new CmsManager();
                    ICmsPage page = (ICmsPage)mgr.GetPage(id);
                    string navigateUrl = string.Empty;
                    // External URL pages link to their external address; other pages use their
                    // default URL.
                    if (page.PageType == Telerik.Cms.CmsPageType.ExternalUrl)
                    {
                        navigateUrl = page.ExternalUrl;
                    }
                    else
                    {
                        navigateUrl = page.DefaultUrl.Url;
                    }

                    // ResolveClientUrl turns app-relative paths such as ~/about into paths usable
                    // from the current request.
                    writer.WriteAttribute("href", ctrl.ResolveClientUrl(navigateUrl));
                }
                else
                {
				    writer.WriteAttribute("href", ctrl.ResolveClientUrl(ctrl.NavigateUrl));
                }
			}
			
			// Besides href, only the Attributes collection is copied; CssClass, ID and style
			// properties are not written to the anchor.
			foreach (string key in ctrl.Attributes.Keys)
			{
				writer.WriteAttribute(key, ctrl.Attributes[key]);
			}
			
			writer.Write(">");

			RenderContents(writer);
			
			writer.Write("</a>");
		}

		protected override void RenderContents(HtmlTextWriter output)
		{
			// Text is written as is, so the inner content is not HTML-encoded and child controls
			// are not rendered.
			output.Write(Text);
		}
	}
}
