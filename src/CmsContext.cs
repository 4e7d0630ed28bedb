using System.Web;

namespace Telerik.Cms
{
	/// <summary>
	/// Keys and checks for CMS data kept per request.
	/// </summary>
	public static class CmsContext
	{
		/// <summary>
		/// The HttpContext.Items key holding the current CmsHttpRequest.
		/// </summary>
		public const string CurrentRequestKey = "sf_cmsrequest";

		/// <summary>
		/// Tells whether the request is the search indexer rendering a page (Items["SF_Crawler"]).
		/// </summary>
		public static bool IsRequestCrawler(HttpContext context)
		{
			return context != null && true.Equals(context.Items["SF_Crawler"]);
		}
	}
}
