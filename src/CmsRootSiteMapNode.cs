/*
 * Root node of the CMS site map: its key is the empty Guid, it has no URL and a bracketed
 * localized title, it holds the root page, and it grants access to every user.
 */
using System;
using System.Web;
using Telerik.Cms.Resources;
using Telerik.Cms.Web;

namespace Telerik.Cms
{
	public class CmsRootSiteMapNode: System.Web.SiteMapNode
	{
		protected IRootPage root;

		public CmsRootSiteMapNode( CmsSiteMapProvider provider, IRootPage root)
			: base( provider, Guid.Empty.ToString(), string.Empty, "[" + Messages.SiteMap + "]" )
		{
			this.root = root;
		}

		public override bool IsAccessibleToUser( HttpContext context )
		{
			return true;
		}

		public IRootPage RootPage
		{
			get { return root; }
		}

	}

}
