/*
 * HTTP module variant that gets its URL from the legacy regex rewriter. It returns the rewritten
 * raw request URL when a rule matches and an empty string when none does.
 */
using System;
using System.Web;

namespace Telerik.Cms.Web.OldUrlRewriting
{
    [Obsolete]
    public class CmsHttpModuleUrlRewrite : CmsHttpModule
    {
        protected override string GetUrl(HttpContext context)
        {
            bool rewrited;
            string rewriteResult = AdvancedUrlRewriter.GetRewritedURL(context.Request.RawUrl, out rewrited);
            if (rewrited)
            {
                return rewriteResult;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
