using System;
using System.Web.Caching;
using Telerik.Caching;

namespace Telerik.Cms.Caching
{	
	/// <summary>
	/// This class monitors the keys of registered ICmsPage cache keys
	/// </summary>
	public class CmsPageCacheDependency : CacheDependencyBase
	{

		/// <summary>
		/// Registration runs once, on first use of the type, so page commands only map to this
		/// dependency's key after some instance or static member has been touched.
		/// </summary>
		static CmsPageCacheDependency()
		{
			CacheDependencyHandler.Current.RegisterCacheDependacy(typeof(ICmsPage), new EventHashDelegate(GetDependencyKey));
		}

		/// <summary>
		/// Maps a page command to the key this dependency was created with: the hash of the page
		/// id, so only the dependency built for that page is matched.
		/// </summary>
		private static int GetDependencyKey(object sender, Telerik.ExecutedEventArgs args)
		{
            return args.ItemID.GetHashCode();
		}

		/// <summary>
		/// Initializes a new instance of the cache dependacy for a page with the specified commands
		/// </summary>
		/// <param name="pageId">The page id.</param>
		/// <param name="commands">The commands.</param>
		public CmsPageCacheDependency(Guid pageId, params string[] commands)
			: base(pageId.GetHashCode(), commands)
		{
		}		
	}

	/// <summary>
	/// This class monitors the keys of registered ICmsPage cache keys
	/// </summary>
	internal class CmsCommandCacheDependency : CacheDependencyBase
	{

		/// <summary>
		/// Registers against ICmsPage as well, so every page command is also hashed by command name
		/// for dependencies of this type.
		/// </summary>
		static CmsCommandCacheDependency()
		{
			CacheDependencyHandler.Current.RegisterCacheDependacy(typeof(ICmsPage), new EventHashDelegate(GetDependencyKey));
		}

		/// <summary>
		/// Keys by command name, so any page raising the same command matches, whatever its id.
		/// </summary>
		private static int GetDependencyKey(object sender, Telerik.ExecutedEventArgs args)
		{
            return args.CommandName.GetHashCode();
		}

		/// <summary>
		/// Initializes a new instance of the cache dependacy for a page with the specified commands
		/// </summary>
		/// <param name="command">The command.</param>
		public CmsCommandCacheDependency(string command)
            : base(command.GetHashCode(), null)
		{
		}		
	}
	

	/// <summary>
	/// This class provides monitors the keys of registered templates
	/// </summary>
	public class CmsTemplateCacheDependency : CacheDependencyBase
	{
		/// <summary>
		/// Registration is tied to IPageTemplate, so only template commands reach this key
		/// function.
		/// </summary>
		static CmsTemplateCacheDependency()
		{
			CacheDependencyHandler.Current.RegisterCacheDependacy(typeof(IPageTemplate), new EventHashDelegate(GetDependencyKey));
		}

		/// <summary>
		/// Matches the hash of the template id passed to the constructor.
		/// </summary>
		private static int GetDependencyKey(object sender, Telerik.ExecutedEventArgs args)
		{
            return args.ItemID.GetHashCode();
		}

		/// <summary>
		/// Initializes a new instance of the cache dependacy for a template with the specified commands
		/// </summary>
		/// <param name="templateId">The id of the changed template.</param>
		/// <param name="commands">The commands.</param>
		public CmsTemplateCacheDependency(Guid templateId, params string[] commands)
			: base(templateId.GetHashCode(), commands)
		{
		}
	}

	/// <summary>
	/// This class provides easy initialization of cache dependancy for site maps
	/// </summary>
	public class SiteMapCacheDependency : CacheDependencyBase
	{
		private Web.CmsSiteMapProvider siteMap;

		static SiteMapCacheDependency()
		{
			// Listens to page commands, since page changes alter the site map structure.
			CacheDependencyHandler.Current.RegisterCacheDependacy(typeof(ICmsPage), new EventHashDelegate(GetDependencyKey));
		}

		private static int GetDependencyKey(object sender, Telerik.ExecutedEventArgs args)
		{
            // Only these commands change the tree or its URLs; any other command returns 0 and so
            // matches no site map dependency unless a key happens to hash to 0.
            if (args.CommandName.Equals("UpdatePage") ||
                                        args.CommandName.Equals("PublishNew") ||
                                        args.CommandName.Equals("PageUrlRewriteServiceChange") ||
                                        args.CommandName.Equals("PageOrdinalChanged") ||
                                        args.CommandName.Equals("DeletePage") ||
                                        args.CommandName.Equals("ParentChanged") ||
                                        args.CommandName.Equals("DeleteLanguageVersion"))
            {
                // Must equal the key used in the constructor below, or no command would ever
                // expire the site map.
                return "CmsSiteMapCommands".GetHashCode();               
            }
            return 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteMapCacheDependency"/> class.
        /// </summary>
        public SiteMapCacheDependency() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteMapCacheDependency"/> class.
        /// </summary>
        /// <param name="siteMap">The site map.</param>
        public SiteMapCacheDependency(Web.CmsSiteMapProvider siteMap)
            : base("CmsSiteMapCommands".GetHashCode(), null)
        {
            this.siteMap = siteMap;
        }

        /// <summary>
        /// Actuall disposal of the dependency
        /// </summary>
        protected override void DependencyDispose()
        {
            // The parameterless constructor leaves siteMap null, so disposal then only releases
            // the base dependency.
            if (siteMap != null)
            {
                // Clearing the provider when the dependency expires makes it rebuild from the
                // changed pages.
                siteMap.Clear();
            }

            // Runs after the clear so the base cleanup sees the provider already reset.
            base.DependencyDispose();
        }
    }
}
