namespace Telerik.Cms
{
	using System.Web;
	using System.Web.SessionState;
	using Telerik.Cms.Web;

	public class CmsSiteMap
	{
		/// <summary>
		/// Gets a reference to the CMS provider.
		/// </summary>
		/// <value>A reference to the site map provider.</value>
		public static CmsSiteMapProvider Provider = System.Web.SiteMap.Providers["CmsSiteMapProvider"] as CmsSiteMapProvider;


		/// <summary>
		/// Looks for the provider first by the name CmsSiteMapProvider, then as any registered
		/// provider of this type, and only then creates an unregistered one.
		/// </summary>
		static CmsSiteMap()
		{
			// Make sure the provider hooks onto the specified provider names.
			if ( Provider == null )
			{
				foreach ( System.Web.SiteMapProvider siteMapProvider in System.Web.SiteMap.Providers )
				{
					if ( siteMapProvider is CmsSiteMapProvider )
					{
						Provider = (CmsSiteMapProvider)siteMapProvider;
						break;
					}
				}
			}
			if ( Provider == null )
			{
				Provider = new CmsSiteMapProvider();
				// A provider created here gets null settings and is not added to
				// SiteMap.Providers.
				Provider.Initialize( "CmsSiteMapProvider", null );
			}
		}



		/// <summary>
		/// Gets a value indicating whether the fallback to the default culture is enabled.
		/// </summary>
		public static bool UseCultureFallback
		{
			get { return Provider.UseCultureFallback; }
		}
	}
}
