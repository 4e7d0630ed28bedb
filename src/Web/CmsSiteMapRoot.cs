using System;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;

using Telerik.Cms;
using Telerik.Cms.Web;

namespace Telerik.Cms.Web
{
	/// <summary>
	/// Represents root <see cref="SiteMapNode"/>.
	/// </summary>
	public class CmsSiteMapRoot : SiteMapNode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CmsSiteMapRoot"/> class.
		/// </summary>
		/// <param name="provider">The <see cref="CmsSiteMapProvider"/> that is associated with this node.</param>
		/// <param name="root">The root page of the site.</param>
		public CmsSiteMapRoot(CmsSiteMapProvider provider, IRootPage root)
			: base(provider, "00000000-0000-0000-0000-000000000000", String.Empty,
			"[" + Telerik.Cms.Resources.Messages.SiteMap + "]")
		{
		}

		// Mono's SiteMapNode keeps the first list it gets; the provider filters per request.
		public override SiteMapNodeCollection ChildNodes
		{
			get { return this.Provider.GetChildNodes(this); }
		}

		/// <summary>
		/// Determines whether this <see cref="SiteMapNode"/> is accessible to the user.
		/// </summary>
		/// <returns>
		/// Always return true.
		/// </returns>
		public override bool IsAccessibleToUser(HttpContext context)
		{
			// The root is always visible, so filtering cannot hide the whole tree.
			return true;
		}

		/// <summary>
		/// Gets an instance of <see cref="RootPage"/> associated with this <see cref="CmsSiteMapRoot"/>.
		/// </summary>
		public IRootPage RootPage
		{
			get
			{
				// The root page is fetched again from the provider's manager on every access; the
				// page passed to the constructor is not stored.
				return ((CmsSiteMapProvider)this.Provider)
					.manager.GetRootPage();
			}
		}
	}
}
