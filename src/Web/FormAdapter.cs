/*
 * Control adapter for the form. When the page's postback URL or query string has been changed, it
 * renders through a writer that replaces the form's action attribute with the page's original URL.
 * Otherwise rendering is left as it is.
 */
using System.Web.UI;
using System.Web.UI.Adapters;

namespace Telerik.Cms.Web
{
    public class FormAdapter : ControlAdapter
    {
        protected override void Render(HtmlTextWriter writer)
        {
            CmsPageBase page = this.Page as CmsPageBase;
            if (page != null && (page.PostbackUrlChanged || page.CmsRequest.IsQueryStringChanged))
            {
                base.Render(new CmsFormHtmlTextWriter(writer, (CmsPageBase)this.Page));
            }
            else
            {
                base.Render(writer);
            }
        }

        public class CmsFormHtmlTextWriter : HtmlTextWriter
        {
            private CmsPageBase page;

            /// <summary>
            /// The base gets a null tab string, and InnerWriter is pointed at the underlying writer
            /// so output goes straight to it.
            /// </summary>
            public CmsFormHtmlTextWriter(System.IO.TextWriter writer) : base(writer, null)
            {
                this.InnerWriter = writer;
            }

            public CmsFormHtmlTextWriter(HtmlTextWriter writer) : base(writer, null)
            {
                this.InnerWriter = writer.InnerWriter;
            }

            public CmsFormHtmlTextWriter(System.IO.TextWriter writer, CmsPageBase page)
                : this(writer)
            {
                this.page = page;
            }

            /// <summary>
            /// Chains to the HtmlTextWriter constructor, which unwraps to the given writer's
            /// InnerWriter.
            /// </summary>
            public CmsFormHtmlTextWriter(HtmlTextWriter writer, CmsPageBase page)
                : this(writer)
            {
                this.page = page;
            }

            public override void WriteAttribute(string name, string value, bool fEncode)
            {
                // Only the action attribute is replaced; other attributes, and writers built
                // without a page, pass through as given.
                if (page != null && name == "action")
                {
                    value = UrlHelper.GetOriginalUrl(page);
                }

                base.WriteAttribute(name, value, fEncode);
            }
        }
    }
}
