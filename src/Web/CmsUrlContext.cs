/*
 * Per-request URL context storage plus two wrappers that forward every ICmsUrlContext member to a
 * main context: one adds a query string and an overridable redirect, the other caches where the
 * page extension starts in the path.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Telerik.Cms.Web
{
	public class CmsUrlContext
	{
		/// <summary>
		/// Stored in the current request's Items, so it lives for one request and needs an active
		/// HttpContext.
		/// </summary>
		public static ICmsUrlContext Current
		{
			get
			{
				return (ICmsUrlContext)HttpContext.Current.Items["cmsurlcontext"];
			}
			set
			{
				HttpContext.Current.Items["cmsurlcontext"] = value;
			}
		}
		

		internal static string[] UrlRewriteDataKeys
		{
			get { return (string[])HttpContext.Current.Items["sf_urlrewritedata"]; }
			set { HttpContext.Current.Items["sf_urlrewritedata"] = value; }
		}
		
	}

	public class CmsAdditionalUrlContext : ICmsUrlContext
	{
		ICmsUrlContext mainContext;
		string queryString;
		string redirect;

		/// <summary>
		/// Wraps mainContext, which every read except QueryString and a locally set Redirect goes
		/// to.
		/// </summary>
		public CmsAdditionalUrlContext(ICmsUrlContext mainContext, string queryString)
		{
			this.mainContext = mainContext;
			this.queryString = queryString;
		}

		#region ICmsUrlContext Members

		public System.Guid PageID
		{
			get { return mainContext.PageID; }
		}

		public string Redirect
		{
			get { 
				// A local redirect overrides the main context's; setting null restores the main
				// context's value.
				if(redirect == null)
					return mainContext.Redirect; 
				return redirect;
			}
			set
			{
				redirect = value;
			}
		}

		public string Path
		{
			get { return mainContext.Path; }
		}

		public bool Permanent
		{
			get { return mainContext.Permanent; }
		}

		public Type[] UrlServices
		{
			get { return mainContext.UrlServices; }
		}

		public bool RequireCaching
		{
			get { return mainContext.RequireCaching; }
		}

		public bool RequireSSL
		{
			get { return mainContext.RequireSSL; }
		}

		public bool DenyAnonymous
		{
			get { return mainContext.DenyAnonymous; }
		}

		public bool Navigable
		{
			get { return mainContext.Navigable; }
		}

		public CmsPageType PageType
		{
			get { return mainContext.PageType; }
		}

		public ICmsUrlContext Parent
		{
			get { return mainContext.Parent; }
		}

		public string GetPathWithoutExtension()
		{
			return mainContext.GetPathWithoutExtension();
		}

		public System.Web.SiteMapNode GetSiteMapNode()
		{
			return mainContext.GetSiteMapNode();
		}

		#endregion
		#region AddedContext Members

		public string QueryString
		{
			get
			{
				return queryString;
			}
		}
		#endregion
	}

	public class CachedUrlRewriteServiceContext : ICmsUrlContext
	{
		ICmsUrlContext mainContext;
		string redirect;
		int pathIndex = -1;

		public CachedUrlRewriteServiceContext(ICmsUrlContext mainContext)
		{
			this.mainContext = mainContext;
		}

		#region ICmsUrlContext Members

		public System.Guid PageID
		{
			get { return mainContext.PageID; }
		}

		public string Redirect
		{
			get { 
					return mainContext.Redirect; 
			}
		}

		public string Path
		{
			get { return mainContext.Path; }
		}

		public bool Permanent
		{
			get { return mainContext.Permanent; }
		}

		public Type[] UrlServices
		{
			get { return mainContext.UrlServices; }
		}

		public bool RequireCaching
		{
			get { return mainContext.RequireCaching; }
		}

		public bool RequireSSL
		{
			get { return mainContext.RequireSSL; }
		}

		public bool DenyAnonymous
		{
			get { return mainContext.DenyAnonymous; }
		}

		public bool Navigable
		{
			get { return mainContext.Navigable; }
		}

		public CmsPageType PageType
		{
			get { return mainContext.PageType; }
		}

		public ICmsUrlContext Parent
		{
			get { return mainContext.Parent; }
		}

		/// <summary>
		/// Computed on first read and then kept, so later changes to the main path are not seen.
		/// Example: Path /about.aspx with extension .aspx gives 6; with no or an empty extension it
		/// gives the path length, so the result is never -1.
		/// </summary>
		public int PathIndex
		{
			get
			{
				if ( pathIndex == -1 )
				{
					if ( UrlHelper.PageExtension.Length > 0 )
						pathIndex = mainContext.Path.LastIndexOf( UrlHelper.PageExtension );
					if ( pathIndex == -1 )
						pathIndex = mainContext.Path.Length;
				}
				return pathIndex;
			}
		}

		public string GetPathWithoutExtension()
		{
			return mainContext.GetPathWithoutExtension();
		}

		public System.Web.SiteMapNode GetSiteMapNode()
		{
			return mainContext.GetSiteMapNode();
		}

		#endregion
	}
}
