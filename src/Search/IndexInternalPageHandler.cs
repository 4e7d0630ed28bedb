namespace Telerik.Cms.Search
{
    #region using directives
    
    using System;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    
    using Telerik.Web.UI;
    using Telerik.Cms.Web;
    using Telerik.Cms;

    using CMS = Telerik.Cms;
    
    #endregion

    /// <summary>Class providing search functionality for InternalPage during indexing process</summary>
    public class IndexInternalPageHandler : InternalPage
    {
        #region Fields
        /// <summary>An instance of System.Web.UI.HtmlTextWriter, which receives the rendered page</summary>
        protected HtmlTextWriter internalHtmlWriter;
        private Guid pageId;
        private string culture;
        private string url;
        #endregion
        
        #region Constructors
        /// <summary>Constructor for IndexInternalPageHandler class</summary>
        /// <param name="textWriter">An instance of System.IO.TextWriter, which receives the rendered page</param>
        /// <param name="url">string, representing the url</param>
        /// <param name="pageId">An instance of System.Guid, which represents the Guid of the page</param>
        /// <param name="culture">string, representing the culture</param>
        public IndexInternalPageHandler(TextWriter textWriter, string url, Guid pageId, string culture)
        {
            // All rendered output of this handler goes to this writer, not to the live response.
            this.internalHtmlWriter = new HtmlTextWriter(textWriter);
            this.pageId = pageId;
            this.culture = culture;
            this.url = url;
        }
        #endregion
        
        #region Public methods

        /// <summary>Processes the page request in a separate context, writing the output to the internal writer</summary>
        /// <param name="context">An instance of System.Web.HttpContext, representing the context</param>
        public override void ProcessRequest(HttpContext context)
        {
            // A separate context pairs the incoming request with a response that writes into the
            // internal writer, so the caller's response stays untouched.
            HttpResponse response = new HttpResponse(internalHtmlWriter);
            HttpContext httpContext = new HttpContext(context.Request, response);
            
            // These items feed the base pages. "cmsurlcontext" is read in OnPreInit, "cmscurrcult"
            // in InitializeCulture, and the request key by CmsRequest.
            httpContext.Items["RadControlRandomNumber"] = 0;
            httpContext.Items["SF_Crawler"] = true;
            httpContext.Items["cmspageid"] = this.pageId;
            httpContext.Items["cmsurlcontext"] = UrlHelper.GetUrl(this.pageId);
            httpContext.Items[CmsContext.CurrentRequestKey] = new CmsRequest(url);

            // Without a culture, the thread's current UI culture is kept.
            if (!string.IsNullOrEmpty(this.culture))
            {
                httpContext.Items["cmscurrcult"] = System.Globalization.CultureInfo.GetCultureInfo(this.culture);
            }

            base.ProcessRequest(httpContext);
        }

        /// <summary>Raises the System.Web.UI.Control.Init event</summary>
        /// <param name="e">An instance of System.EventArgs, representing the event arguments</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Looked up after base.OnInit so the managers already exist on the page. Handler
            // detection is then turned off for this render.
            ScriptManager manager = ScriptManager.GetCurrent(this);
            if (manager != null && manager is RadScriptManager)
            {
                ((RadScriptManager)manager).EnableHandlerDetection = false;
            }

            RadStyleSheetManager styleSheetManager = RadStyleSheetManager.GetCurrent(this);
            if (styleSheetManager != null)
            {
                styleSheetManager.EnableHandlerDetection = false;
            }
        }

        /// <summary>Renders the control to the specified HTML writer</summary>
        /// <param name="writer">An instance of System.Web.UI.HtmlTextWriter, which represents the end result of the render process</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // When the internal writer is set, the writer passed in is ignored.
            // InternalPage.Render, including its caching branch, still runs.
            if (this.internalHtmlWriter != null)
            {
                base.Render(internalHtmlWriter);
                return;
            }
            base.Render(writer);
        }
        #endregion
    }
}
