/*
 * Maps requests by host name, so the mapping keys in configuration are host names.
 */
using System.Web;

namespace Telerik.Cms.Web
{
    public class DomainUrlMappingService : UrlMappingServiceBase
    {
        protected override string GetKey(HttpContext context)
        {
            return context.Request.Url.Host;
        }
    }
}
