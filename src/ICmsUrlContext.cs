using System;
using System.Web;

namespace Telerik.Cms
{
	/// <summary>
	/// What a resolved URL points to: the page, how to reach it and the rules for serving it.
	/// </summary>
	public interface ICmsUrlContext
	{
		Guid PageID
		{
			get;
		}

		/// <summary>
		/// The address to redirect to, or null when the page is served at this URL.
		/// </summary>
		string Redirect
		{
			get;
		}

		string Path
		{
			get;
		}

		/// <summary>
		/// Whether a redirect is permanent (301) or temporary (302).
		/// </summary>
		bool Permanent
		{
			get;
		}

		/// <summary>
		/// The URL rewrite services that handle segments after the page path.
		/// </summary>
		Type[] UrlServices
		{
			get;
		}

		bool RequireCaching
		{
			get;
		}

		bool RequireSSL
		{
			get;
		}

		bool DenyAnonymous
		{
			get;
		}

		bool Navigable
		{
			get;
		}

		CmsPageType PageType
		{
			get;
		}

		ICmsUrlContext Parent
		{
			get;
		}

		string GetPathWithoutExtension();

		SiteMapNode GetSiteMapNode();
	}
}
