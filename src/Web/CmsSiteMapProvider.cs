using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.Security;

using Telerik.Web;
using Telerik.Cms.Caching;
using Telerik.Cms.Configuration;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Web
{
	/// <summary>
	/// Defines a custom <see cref="SiteMapProvider"/>. This specific sitemap provider auto-discovers the directories in a 
	/// web application and forms the hierarchy. It also associates a <see cref="SiteMapNode"/>s corresponding to the <see cref="SiteMapNode"/>s being visited.
	/// </summary>	
	public class CmsSiteMapProvider : SiteMapProvider
	{
		/// <summary>
		/// Result of matching a request path against the site map; NotValid is zero, so the default
		/// value of the enum means no match.
		/// </summary>
		protected enum RequestUrlStatus
		{
			NotValid = 0,
			CmsUrl,
			AdditionalUrl
		}


		/// <summary>
		/// Used as synchronization object.
		/// </summary>
		protected readonly object syncRoot = new object();


		/// <summary>
		/// Orders keys in descending ordinal-style order, so when services are scanned by prefix a
		/// longer path such as "/a/b/" comes before its own prefix "/a/" and the most specific
		/// service wins.
		/// </summary>
		private class UrlServicesComparer : IComparer<string>
		{
			#region IComparer<string> Members

			public int Compare(string x, string y)
			{
				// Arguments are swapped on purpose to reverse the order; a null key would throw
				// here.
				return y.CompareTo(x);
			}

			#endregion
		}


		/// <summary>
		/// Used to cache localization state of the Cms site map
		/// </summary>
		internal protected bool isLocalizationEnabled = false;

		/// <summary>
		/// Flag used to determine if a language version should be picked from the parent node.
		/// </summary>
		protected bool useCultureFallback;


		/// <summary>
		/// determines whether secured (not <see cref="SiteMapNode.Navigable"/>) nodes are shown in the SiteMap
		/// </summary>
		private bool showSecured;
		/// <summary>
		/// determines whether nodes that serve technical purposes only (not visible for site visitors) are hidden in the SiteMap
		/// </summary>
		private bool hideUrlServiceNodes;
		/// <summary>
		/// determines how to show/hide nodes that aren't <see cref="CmsSiteMapNode.Navigable"/>
		/// </summary>
		private SiteMapDisplayMode displayMode;
		/// <summary>
		/// reference to <see cref="CmsManager"/> for pages operations
		/// </summary>
		protected internal CmsManager manager = null;
		/// <summary>
		/// the <see cref="CmsSiteMapRoot"/> of the site map 
		/// </summary>
		protected CmsSiteMapRoot root = null;


		/// <summary>
		/// a dictionary containing <see cref="ICmsUrlContext"/> related to the <see cref="CmsSiteMapProvider"/> 
		/// </summary>
		private IDictionary<string, ICmsUrlContext> urlTable = null;
		/// <summary>
		/// a dictionary containing <see cref="CmsSiteMapNode"/>s, keys being <see cref="ICmsPage.ID"/>
		/// </summary>
		private IDictionary<Guid, CmsSiteMapNode> keyTable = null;
		/// <summary>
		/// a hashtable containing <see cref="ICmsPage.ID"/> and corresponding generic list of <see cref="SiteMapNode"/> (child pages)
		/// </summary>
		/// <see cref="Hashtable"/>
		/// <seealso cref="IList{T}"/>
		private IDictionary childNodeCollectionTable = null;
		/// <summary>
		/// a hashtable containing <see cref="SiteMapNode"/> and parent <see cref="SiteMapNode"/>
		/// </summary>
		private IDictionary parentNodeTable = null;
		/// <summary>
		/// a dictionary of the added <see cref="UrlRewriteServiceBase"/> items
		/// </summary>
		/// <seealso cref="IDictionary"/>
		private IDictionary<string, CmsSiteMapNode> servicesTable = null;
		/// <summary>
		/// a dictionary containing surogate context for content from pages folder
		/// </summary>
		private IDictionary<string, ICmsUrlContext> cachedServicesTable = null;
		/// <summary>
		/// the <see cref="AggregateCacheDependency"/> of cached sitemap items (CMS pages)
		/// </summary>
		private AggregateCacheDependency cacheDependency = null;


		/// <summary>
		/// Set only from the lowercaseUrls attribute and false when it is absent or empty.
		/// </summary>
		private bool lowercaseUrls;
		/// <summary>
		/// Lowercased application path with the trailing slash removed, so the site root "/"
		/// becomes the empty string; path walking in GetUrlContext stops when it reaches this
		/// value.
		/// </summary>
		private string appPath;


		/// <summary>
		/// <see cref="CmsSiteMapProvider.Initialize"/>
		/// </summary>
		/// <param name="name">name of the provider</param>
		/// <param name="attributes"><see cref="NameValueCollection"/> of attributes, which may include only the following:
		/// <list type="bullet">
		/// <item>
		/// <term><see cref="displayMode">displayMode</see></term>
		/// <description> determines how to show/hide nodes that aren't <see cref="CmsSiteMapNode.Navigable"/></description>
		/// </item>
		/// <item>
		/// <term><see cref="showSecured">showSecured</see></term>
		/// <description>determines whether secured (not <see cref="SiteMapNode.Navigable"/>) nodes are shown in the SiteMap</description>
		/// <see cref="IsAccessibleToUser"/>
		/// </item>
		/// <item>
		/// <term><see cref="hideUrlServiceNodes">hideUrlServiceNodes</see></term>
		/// <description> determines whether nodes that serve technical purposes only (not visible for site visitors) are hidden in the SiteMap</description>
		/// </item>
		/// <item>
		/// <term><see cref="LowercaseUrls">lowercaseUrls</see></term>
		/// <description>Containing the lowercase directory names to use in the site map. All other characters are used as specified in the configuration (bool default is false) </description>
		/// </item>
		/// 
		/// </list>
		/// </param>
		public override void Initialize(string name, NameValueCollection attributes)
		{
			base.Initialize(name, attributes);

			if (manager == null)
			{
				manager = new CmsManager();
			}

			// Computed once, so later lookups compare against the application path as it was at
			// initialization.
			appPath = UrlHelper.LowerApplicationPath.TrimEnd('/');

			isLocalizationEnabled = Telerik.Localization.LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None;

			if (attributes != null)
			{
				string showSecuredValue = attributes["showSecured"];
				if (showSecuredValue == null)
				{
					showSecured = false;
				}
				else
				{
					if (!Boolean.TryParse(showSecuredValue, out this.showSecured))
					{
						throw new ProviderException("Value must be a bool: showSecured");
					}
				}

				string hideUrlServiceNodesValue = attributes["hideUrlServiceNodes"];
				if (hideUrlServiceNodesValue == null)
				{
					// Service nodes are hidden unless the attribute says otherwise, while secured
					// nodes are hidden by default (showSecured is false).
					hideUrlServiceNodes = true;
				}
				else
				{
					if (!Boolean.TryParse(hideUrlServiceNodesValue, out this.hideUrlServiceNodes))
					{
						throw new ProviderException("Value must be a bool: hideUrlServiceNodes");
					}
				}

				string displayModeValue = attributes["displayMode"];
				if (displayModeValue != null)
				{
					// Parsing ignores case; an unknown name throws from Enum.Parse instead of
					// falling back to a default.
					this.displayMode = (SiteMapDisplayMode)Enum.Parse(typeof(SiteMapDisplayMode), displayModeValue, true);
				}

				// Culture fallback is read only when localization is on and specific cultures are
				// allowed; in every other case it stays false.
				if (this.isLocalizationEnabled && Telerik.Localization.LocalizationManager.AllowSpecificCultures)
				{
					string useCultureFallbackValue = attributes["useCultureFallback"];

					if (useCultureFallbackValue != null)
					{
						if (!Boolean.TryParse(useCultureFallbackValue, out this.useCultureFallback))
						{
							throw new ProviderException("Value must be a bool: useCultureFallback");
						}
					}
					else
					{
						this.useCultureFallback = true;
					}
				}

				if (!String.IsNullOrEmpty(attributes["lowercaseUrls"]))
				{
					// Boolean.Parse throws a FormatException here, not a ProviderException, when
					// the value is not a bool.
					lowercaseUrls = Boolean.Parse(attributes["lowercaseUrls"]);
				}
			}
		}

		/// <summary>
		/// Returns <see cref="SiteMapNode"/> related with URL
		/// </summary>
		/// <param name="rawUrl">
		/// URL for which the <see cref="SiteMapNode"/> should be retrieved
		/// </param>
		/// <returns>
		/// Returns if a match is found; otherwise, null.
		/// </returns>
		/// <remarks>
		/// <para>if result is null -> <see cref="CmsSiteMapNode"/> was not accessible to user (<see cref="IsAccessibleToUser"/> is false) 
		/// or the <paramref name="rawUrl"/> was not found in hashtable.</para>
		/// </remarks>
		public override SiteMapNode FindSiteMapNode(string rawUrl)
		{
			// The query string is cut off first so it can never become part of the lookup key.
			int index = rawUrl.IndexOf('?');
			if (index > -1)
			{
				rawUrl = rawUrl.Substring(0, index);
			}

			// Resolves the address to an absolute path and then back to an application-relative
			// form, so "~/x" and "/app/x" give the same key.
			string path = UrlHelper.UnresolveUrl(
				Telerik.Web.UrlPath.ResolveUrl(rawUrl));

			ICmsUrlContext urlContext = GetUrlContext(path, true);

			if (urlContext != null)
			{
				return this.ReturnNodeIfAccessible(urlContext.GetSiteMapNode() as CmsSiteMapNode);
			}

			return null;
		}

		/// <summary>
		/// Returns a <see cref="CmsSiteMapNode"/> related with the specified key.
		/// </summary>
		/// <param name="key">
		/// The guid of the <see cref="CmsSiteMapNode"/> to retrieve, <see cref="CmsSiteMapNode.ID"/>.
		/// </param>
		/// <returns>
		/// Returns if a match is found; otherwise, null.
		/// </returns>
		/// <remarks>
		/// <para>if result is null -> <see cref="CmsSiteMapNode"/> was not accessible to user (<see cref="IsAccessibleToUser"/> is false) 
		/// or the <paramref name="key"/> was not found in hashtable. The <see cref="RootNode"/> is returned if <paramref name="key"/> is <see cref="Guid.Empty"/> </para>
		/// </remarks>
		public override SiteMapNode FindSiteMapNodeFromKey(string key)
		{
			// Throws if the key is not a GUID string; the all-zero GUID is the root node's key.
			Guid pageId = new Guid(key);
			if (pageId == Guid.Empty)
			{
				return this.RootNode;
			}

			ICmsUrlContext urlContext = this.GetUrlContext(pageId);
			if (urlContext != null)
			{
				return this.ReturnNodeIfAccessible(urlContext.GetSiteMapNode() as CmsSiteMapNode);
			}

			return null;
		}

		/// <summary>
		/// Provides a supplementary method to child nodes retrieving, where we can explicitly deny to return non Navigable nodes.
		/// </summary>
		/// <param name="parentNode">Current node, whose children should be retrieved.</param>
		/// <returns>Returns collection of child nodes for the specified node.</returns>
		public override SiteMapNodeCollection GetChildNodes(SiteMapNode parentNode)
		{
			return this.GetChildNodes(parentNode, this.displayMode);
		}

		/// <summary>
		/// <para>provides collection of child nodes, where we can control Navigable nodes</para>
		/// </summary> 
		/// <param name="parentNode">
		/// <para>parent node, for which child <see cref="CmsSiteMapNode">CmsSiteMapNodes</see> we would like to retrieve</para> 
		/// </param>
		/// <param name="displayMode">
		/// <see cref="SiteMapDisplayMode"/>
		/// </param>
		/// <returns>
		/// <para>Returns <see cref="SiteMapNodeCollection">SiteMapNodeCollection</see> containing Navigable and accesible child nodes for the specified node.</para>
		/// </returns>
		public virtual SiteMapNodeCollection GetChildNodes(SiteMapNode parentNode, SiteMapDisplayMode displayMode)
		{
			if (parentNode == null)
			{
				// The reported parameter name does not match the real one, so callers that check
				// ParamName will see "node".
				throw new ArgumentNullException("node");
			}

			var childNodes = this.BuildChildNodes(parentNode);

			// if there are no child nodes to display we'll return an empty, read only, collection
			if (childNodes == null || childNodes.Count == 0)
			{
				return SiteMapNodeCollection.ReadOnly(new SiteMapNodeCollection());
			}

			HttpContext context = HttpContext.Current;
			SiteMapNodeCollection filteredNodes = new SiteMapNodeCollection(childNodes.Count);

			CmsSiteMapNode cmsNode;
			foreach (SiteMapNode childNode in childNodes)
			{
				cmsNode = childNode as CmsSiteMapNode;
				if (cmsNode != null)
				{
					// Only NavigableOnly mode drops non-navigable CMS nodes; other modes keep them, but
					// access checks still apply to every node.
					if (displayMode == SiteMapDisplayMode.NavigableOnly)
					{
						if (!cmsNode.Navigable)
						{
							continue;
						}
					}
				}

				if (childNode.IsAccessibleToUser(context))
				{
					filteredNodes.Add(childNode);
				}
			}

			return SiteMapNodeCollection.ReadOnly(filteredNodes);
		}

		/// <summary>
		/// Provides custom parent node retrieving.
		/// </summary>
		/// <param name="node">Current node, whose parent node should be retrieved.</param>
		/// <returns>Returns the parent node for the specified node.</returns>
		public override SiteMapNode GetParentNode(SiteMapNode node)
		{
			CmsSiteMapNode cmsNode = node as CmsSiteMapNode; 
			if (cmsNode != null)
			{
				CmsSiteMapNode parentNode = cmsNode.Parent as CmsSiteMapNode;
				if (parentNode != null)
				{
					// When URL mapping is on, the global root is never returned as a parent; the
					// mapped root from GetRootNodeCore takes its place.
					if (!CmsUrlMappingManager.Enabled || !parentNode.Equals(this.RootNode))
					{
						return parentNode;
					}
				}

				return this.GetRootNodeCore();
			}

			// Non-CMS nodes, such as the temporary nodes built for template requests, are looked
			// up in the parent table and give null when they are not stored there.
			return (SiteMapNode)this.ParentNodeTable[node];
		}

		/// <summary>
		/// Returns <see cref="CmsSiteMapNode"/> corinsponding to root node of the sitemap.
		/// </summary>
		/// <returns>Returns <see cref="CmsSiteMapNode"/> corinsponding to root node of the sitemap.</returns>
		protected override SiteMapNode GetRootNodeCore()
		{
			// Double-checked lock, so that only one root is built even when several requests
			// arrive at once.
			if (root == null)
			{
				// Initialize the root singleton thread-safely.
				lock (syncRoot)
				{
					if (root == null)
					{
						root = new CmsSiteMapRoot(this, manager.GetRootPage());
					}
				}
			}
			return root;
		}

		/// <summary>
		/// Gets the <see cref="SiteMapNode"/> that corresponds to the current URL.
		/// </summary>
		/// <value>The <see cref="SiteMapNode"/> that corresponds to the current URL.
		/// </value>
		public override SiteMapNode CurrentNode
		{
			get
			{
				// The URL context of the request takes priority over the base lookup by URL.
				ICmsUrlContext urlContext = CmsUrlContext.Current;
				if (urlContext != null)
				{
					return urlContext.GetSiteMapNode();
				}

				return base.CurrentNode;
			}
		}

		/// <summary>
		/// Checks if given node is not null, and accessible to the user in the current context and returns it otherwise returns null.
		/// </summary>
		/// <param name="node">A <see cref="CmsSiteMapNode"/> instance to check.</param>
		/// <returns>The node if accessible, otherwise returns null.</returns>
		private SiteMapNode ReturnNodeIfAccessible(CmsSiteMapNode node)
		{
			if (node != null && node.IsAccessibleToUser(HttpContext.Current))
			{
				return node;
			}

			return null;
		}

		#region Cms Url Rewrite

		/// <summary>
		///  default node retrieval
		/// </summary>
		/// <param name="upLevel">non-negative number -> the depth from the currently visited page, 
		/// that the ancestor structure has to be built</param>
		/// <remarks>
		/// <para>for technical reasons, this method has been modified a little, it was useless to create
		/// a node and parent node related to the current node and add it to the hashtable (persistent cache),
		/// the node and its hierarchy is thus built just in time, according to the requested URL (HttpContext)</para>
		/// </remarks>
		public override System.Web.SiteMapNode GetCurrentNodeAndHintAncestorNodes(int upLevel)
		{
			SiteMapNode resultNode = base.GetCurrentNodeAndHintAncestorNodes(upLevel);

			if (resultNode == null)
			{
				// This runs only when the base lookup failed; it builds two throwaway nodes so
				// that template requests still have a path up to the root.
				string requestPath = HttpContext.Current.Request.RawUrl;
				int queryStringIndex = requestPath.IndexOf("?");
				if (queryStringIndex != -1)
				{
					requestPath = requestPath.Substring(0, queryStringIndex);
				}

				// Lowercased so that the extension test and the node URLs do not depend on the
				// request's casing.
				requestPath = requestPath.ToLower();

				if (requestPath.EndsWith(UrlHelper.TemplateExtension, StringComparison.OrdinalIgnoreCase))
				{
					resultNode = new SiteMapNode(this, "root", requestPath, "Current Node");
					SiteMapNode parentNode = new SiteMapNode(this, string.Empty, requestPath, "Parent Node");
					resultNode.ParentNode = parentNode;
					parentNode.ParentNode = this.RootNode;
				}
			}

			// When service nodes are shown, the first rewrite service that builds a node is put
			// under the CMS page node and replaces it as the current node.
			if (!this.hideUrlServiceNodes)
			{
				CmsSiteMapNode node = resultNode as CmsSiteMapNode;
				if (node != null)
				{
					string[] keys = CmsUrlContext.UrlRewriteDataKeys;
					if (keys != null && keys.Length > 0)
					{
						SiteMapNode urlServiceNode = null;
						HttpContext context = HttpContext.Current;
						foreach (string key in keys)
						{
							IUrlRewriteData urlRewriteData = (IUrlRewriteData)context.Items[key];
							if (urlRewriteData != null)
							{
								urlServiceNode = urlRewriteData.BuildSiteMap(this);
								if (urlServiceNode != null)
								{
									urlServiceNode.ParentNode = node;
									return urlServiceNode;
								}
							}
						}
					}
				}
			}

			return resultNode;
		}

		/// <summary>
		/// gets the root node (home page) of the current site map
		/// </summary>
		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ProviderException"/>
		public override System.Web.SiteMapNode RootNode
		{
			get
			{
				// With URL mapping on, each mapped host or path has its own root. The lookup skips
				// mapping again so it cannot recurse, and it falls back to the global root.
				if (CmsUrlMappingManager.Enabled)
				{
					string rootPath = null;
					if (CmsUrlMappingManager.TryGetRootPath(HttpContext.Current, out rootPath))
					{
						ICmsUrlContext urlContext = this.GetUrlContext(rootPath, true, true);
						if (urlContext != null)
						{
							return urlContext.GetSiteMapNode();
						}
					}
				}

				return base.RootNode;
			}
		}


		#endregion

		/// <summary>
		/// Determines whether a node should be returned to a user. 
		/// </summary>
		/// <param name="context">The <see cref="HttpContext"/> object created for the request.</param>
		/// <param name="node">The <see cref="SiteMapNode"/> to check for user access permission.</param>
		/// <returns>true if the <paramref name="node"/> is accessible to the user; otherwise, false.</returns>
		/// <remarks>
		/// <para>if the page is for users and is not properly readable by current user returns false</para>
		/// <para>to enable secured nodes see <see cref="CmsSiteMapProvider.showSecured"/></para>
		/// </remarks>
		public override bool IsAccessibleToUser(HttpContext context, SiteMapNode node)
		{
			// With showSecured on, the page permission check is skipped and only the base check,
			// which uses roles, applies.
			if (!this.showSecured)
			{
				CmsSiteMapNode cmsNode = node as CmsSiteMapNode;
				if (cmsNode != null && cmsNode.DenyAnonymous)
				{
					ICmsPage page = cmsNode.GetCmsPage();

					ISecured securedPage = page as ISecured;
					if (securedPage != null)
					{
						// Pages that deny anonymous users and are secured are decided only by the
						// View permission; the base role check is not consulted for them.
						var pageView = new PagePermission(page, CrudRights.View);
						return pageView.CheckDemand();
					}
				}
			}

			return base.IsAccessibleToUser(context, node);
		}



		/// <summary>
		/// Returns the cached node for a page ID, or loads the page and caches it. Guid.Empty and
		/// unknown IDs give null.
		/// </summary>
		private CmsSiteMapNode GetNode(Guid id, ICmsPage page)
		{
			if (id == Guid.Empty)
			{
				return null;
			}

			CmsSiteMapNode node;
			if (this.KeyTable.TryGetValue(id, out node))
			{
				return node;
			}

			// Try to initialize the node thread-safely.
			lock (syncRoot)
			{
				// Checked again inside the lock because another thread may have cached the node
				// after the first check.
				if (this.KeyTable.TryGetValue(id, out node))
				{
					return node;
				}

				if (page == null)
				{
					page = manager.GetPage(id) as ICmsPage;
					if (page == null)
					{
						return null;
					}
				}

				// Passing a null parent makes CacheNode cache the ancestor chain as well.
				return this.CacheNode(page, null);
			}
		}


		/// <summary>
		/// returns <see cref="ICmsUrlContext"/> associated with given page id
		/// </summary>
		/// <param name="id">id of the page of the requested <see cref="ICmsUrlContext"/></param>
		/// <returns><see cref="ICmsUrlContext"/> associated with the id, null if not found</returns>
		public ICmsUrlContext GetUrlContext(Guid id)
		{
			return this.GetNode(id, null); 
		}
	
		/// <summary>
		/// returns <see cref="ICmsUrlContext"/> associated with given path
		/// </summary>
		/// <param name="url"><para>virtual path, that serves for retrieval of the surogate <see cref="ICmsUrlContext"/></para></param>
		/// <param name="skipSvcs"><para>
		/// true -> read from <see cref="cachedServicesTable">
		/// hashtable, that serves for caching services that are valid for e.g. all urls under a common folder
		/// </see> true -> read from <see cref="CachedServicesTable"/>, false -> skip, not valid
		/// </para></param>
		/// <returns><see cref="ICmsUrlContext"/> associated with the path, null if not found</returns>
		public ICmsUrlContext GetUrlContext(string url, bool skipSvcs)
		{
			ICmsUrlContext urlContext = this.GetUrlContext(url, skipSvcs, false);
			
			// Validate current url path as a part of the current sitemap according to the langauge version of the path
			if (CmsUrlMappingManager.Enabled && urlContext != null)
			{
				HttpContext context = HttpContext.Current;
				// The "cmspagemode" item skips the mapping access check; when it is absent, a node
				// that does not belong to the current mapped site is treated as not found.
				if (context != null && context.Items["cmspagemode"] == null)
				{
					CmsSiteMapNode node = urlContext.GetSiteMapNode() as CmsSiteMapNode;
					if (node != null && !node.IsAccessible(context))
					{
						return null;
					}
				}
			}

			return urlContext;
		}

		/// <summary>
		/// returns <see cref="ICmsUrlContext"/> associated with given path
		/// </summary>
		/// <param name="url"><para>virtual path, that serves for retrieval of the surogate <see cref="ICmsUrlContext"/></para></param>
		/// <param name="skipSvcs"><para>
		/// true -> read from <see cref="cachedServicesTable">
		/// hashtable, that serves for caching services that are valid for e.g. all urls under a common folder
		/// </see> true -> read from <see cref="CachedServicesTable"/>, false -> skip, not valid
		/// </para></param>
		/// <param name="skipMappingService">true to skip resolving the path through the url mapping</param>
		/// <returns><see cref="ICmsUrlContext"/> associated with the path, null if not found</returns>
		protected internal ICmsUrlContext GetUrlContext(string url, bool skipSvcs, bool skipMappingService)
		{
			// Key form: lowercased, with no trailing slash, so "/App/About/" and "/app/about" give
			// the same key.
			var path = url.TrimEnd('/').ToLower();

			ICmsUrlContext urlContext; 

			if (!skipMappingService && CmsUrlMappingManager.Enabled)
			{
				HttpContext context = HttpContext.Current;
				if (context != null)
				{
					// Get the trimmed from master url
					string mappedUrl = CmsUrlMappingManager.UnresolvePath(url, context);
					if (!String.IsNullOrEmpty(mappedUrl))
					{
						// The mapped form is tried first with mapping turned off; if it fails, the
						// code falls through to the raw path.
						urlContext = this.GetUrlContext(mappedUrl, skipSvcs, true);
						if (urlContext != null)
						{
							return urlContext;
						}
					}
				}
			}

			string clearPath;
			// This may add the page extension to path, so later lookups use the normalized key,
			// while clearPath has no extension.
			bool isRequestValid = this.ValidateRequestUrl(ref path, out clearPath);

			if (!isRequestValid)
			{
				return null;
			}


			// Strip last directory on each iteration until we finds a CmsPage matching path (succesive transformation)
			lock (syncRoot)
			{
				if (UrlTable.TryGetValue(path, out urlContext))
				{
					return urlContext;
				}
				if (CachedServicesTable.TryGetValue(path, out urlContext))
				{
					return urlContext;
				}

				// The application root itself maps to the configured home page.
				if (clearPath.Equals(appPath))
				{
					return GetNode(UrlHelper.HomePage.ID, null);
				}

				string parent = GetParentPath(clearPath);
				// Walks up from the deepest folder until an ancestor page is cached, for example
				// "/app/a/b" then "/app/a" then appPath; a path without a slash has the root above it.
				while (parent != appPath)
				{
					if (UrlTable.TryGetValue(parent + UrlHelper.PageExtension, out urlContext))
					{
						break;
					}

					parent = GetParentPath(parent);
				}

				CmsSiteMapNode node = null;
				Guid parentId;

				if (urlContext == null)
				{
					parentId = Guid.Empty;
				}
				else
				{
                    node = urlContext as CmsSiteMapNode;
					if (node == null)
					{
						// A cached context for the ancestor that is not a page node, such as an
						// extra URL, cannot be used as a parent, so the lookup stops.
						return null;
					}

					parentId = node.PageID;
				}

				// return matching child page
				string[] names = clearPath.Substring(parent.Length).TrimStart('/').Split(UrlHelper.PathSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (names.Length > 0)
				{
					bool isValidRequest = true;
					// Loads and caches each remaining segment in turn under the last one found; a
					// missing segment abandons the structured match.
					for (int i = 0; i < names.Length; i++)
					{
						ICmsPage page = manager.GetChildPageByName(parentId, names[i]) as ICmsPage;
						if (page == null)
						{
							isValidRequest = false;
							break;
						}

						node = this.CacheNode(page, node);
						parentId = page.ID;
					}

					if (isValidRequest)
					{
						return node;
					}
				}

				// Extra URLs are stored in "~/..." form, so the application path is replaced with
				// "~". The original url is used here, with its casing and any trailing slash kept.
				ICmsPage urlPage = manager.GetPageByAdditionalUrl("~" + url.Substring(appPath.Length)) as ICmsPage;
				if (urlPage != null)
				{
					// Caching the page registers its extra URLs in UrlTable; if path is not among
					// them afterwards, the result is null and services are not tried.
					this.CacheNode(urlPage, null);

					if (UrlTable.TryGetValue(path, out urlContext))
					{
						return urlContext;
					}

					return null;
				}

				if (!skipSvcs)
				{
					// Keys are sorted in descending order, so the longest matching folder prefix
					// is found first.
					foreach (var serviceNode in this.ServicesTable)
					{
						if (path.StartsWith(serviceNode.Key))
						{
							return serviceNode.Value;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Check against the directory validation rules
		/// </summary>
		/// <param name="path"></param>
		/// <param name="clearPath"></param>
		/// <returns></returns>
		protected virtual bool ValidateRequestUrl(ref string path, out string clearPath)
		{
			// If path contains the page extension, clearPath is the part before it; otherwise
			// clearPath stays the whole path.
			clearPath = path;

			int index = 0;
			if (!String.IsNullOrEmpty(UrlHelper.PageExtension))
			{
				// Uses the last occurrence, so "/a.aspx.b.aspx" cuts at the final extension.
				index = path.LastIndexOf(UrlHelper.PageExtension);
				if (index != -1)
				{
					clearPath = path.Substring(0, index);
					return true;
				}
			}
			index = path.LastIndexOf(".");
			if (index != -1)
			{
				string ext = path.Substring(index);
				if (UrlHelper.Extensions.Contains(ext) || this.IsValidCmsUrlExtension(ext))
				{
					// A known extension is accepted, but path is not given the page extension.
					return true;
				}
				else if (!UrlHelper.HandleAllExtensions)
				{
					return false;
				}
			}

			if (UrlHelper.AllowExtensionless)
			{
				// An extensionless path is turned into a page key, for example "/app/about"
				// becomes "/app/about" followed by the page extension, while clearPath keeps the
				// form without an extension.
				path = path + UrlHelper.PageExtension;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks if extension is valid for CMS 
		/// </summary>
		/// <param name="extension"></param>
		/// <returns></returns>
		protected virtual bool IsValidCmsUrlExtension(string extension)
		{
			// The comparison is case-sensitive, but callers pass paths that are already
			// lowercased.
			return extension.Equals(".aspx");
		}

		/// <summary>
		/// Checks if Additional Url extension is Valid
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		protected virtual bool ValidateAdditionalUrlExtension(string path)
		{
			if (!String.IsNullOrEmpty(path))
			{
				int index = path.LastIndexOf(UrlHelper.PageExtension);
				if (index != -1)
				{
					return true;
				}
				return false;
			}
			// An empty or null path counts as valid.
			return true;
		}

		/// <summary>
		/// Checks if set extension is valid for cms request
		/// </summary>
		/// <param name="extension"></param>
		/// <returns></returns>
		protected virtual bool CheckRequestUrlExtension(string extension)
		{
			return String.IsNullOrEmpty(extension) ||
				extension.Equals(UrlHelper.PageExtension, StringComparison.OrdinalIgnoreCase) ||
				extension.Equals(".aspx", StringComparison.OrdinalIgnoreCase);
		}

		protected internal string RemoveExtension(string path)
		{
			if (!String.IsNullOrEmpty(UrlHelper.PageExtension))
			{
				// Cuts at the first occurrence, unlike ValidateRequestUrl, which cuts at the last.
				int index = path.IndexOf(UrlHelper.PageExtension);
				if (index != -1)
				{
					return path.Substring(0, index);
				}
			}
			return path;
		}

		//we want to cache services, that are not related to any node (url), but corespond to a whole folder,  
		//i.e. .js, .css, .png, .jpeg
		internal void CacheUrlRewriteServiceItem(string path, CachedUrlRewriteServiceContext serviceContext)
		{
			// Try to initialize the node thread-safely.
			lock (syncRoot)
			{
				// The first context registered for a folder wins; later ones are ignored.
				if (!CachedServicesTable.Keys.Contains(path))
				{
					CachedServicesTable.Add(path, serviceContext);
				}
			}
		}

		/// <summary>
		/// returns cache dependency
		/// </summary>
		/// <returns></returns>
		public CacheDependency CloneCacheDependency()
		{
			return new SiteMapCacheDependency();
		}

		/// <summary>
		/// Clears <see cref="CmsSiteMapProvider"/>.
		/// </summary>
		protected internal void Clear()
		{
			lock (syncRoot)
			{
				if (childNodeCollectionTable != null)
				{
					childNodeCollectionTable.Clear();
				}
				if (urlTable != null)
				{
					urlTable.Clear();
				}
				if (parentNodeTable != null)
				{
					parentNodeTable.Clear();
				}
				if (keyTable != null)
				{
					keyTable.Clear();
				}
				if (cachedServicesTable != null)
				{
					cachedServicesTable.Clear();
				}
				if (servicesTable != null)
				{
					servicesTable.Clear();
				}

				// Dropping the dependency makes the next CacheNode call build a new one.
				cacheDependency = null;

				this.OnClear();
			}
		}

		/// <summary>
		/// Invoked before site map is cleared.
		/// </summary>
		protected virtual void OnClear()
		{ }

		/// <summary>
		/// Creates the <see cref="CmsSiteMapNode"/>.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="parentNode">The parent node.</param>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		protected virtual CmsSiteMapNode CreateSiteMapNode(ICmsPage page, CmsSiteMapNode parentNode, string path)
		{
			return new CmsSiteMapNode(this, page, parentNode, path);
		}

		#region Protected properties

		internal IDictionary ChildNodeCollectionTable
		{
			get
			{
				if (childNodeCollectionTable == null)
				{
					lock (syncRoot)
					{
						if (childNodeCollectionTable == null)
						{
							childNodeCollectionTable = new Hashtable();
						}
					}
				}

				return childNodeCollectionTable;
			}
		}

		internal IDictionary ParentNodeTable
		{
			get
			{
				if (parentNodeTable == null)
				{
					lock (syncRoot)
					{
						if (parentNodeTable == null)
						{
							parentNodeTable = new Hashtable();
						}
					}
				}

				return parentNodeTable;
			}
		}

		internal IDictionary<Guid, CmsSiteMapNode> KeyTable
		{
			get
			{
				if (keyTable == null)
				{
					lock (syncRoot)
					{
						if (keyTable == null)
						{
							keyTable = new Dictionary<Guid, CmsSiteMapNode>();
						}
					}
				}

				return keyTable;
			}
		}

		internal IDictionary<string, ICmsUrlContext> UrlTable
		{
			get
			{
				if (urlTable == null)
				{
					lock (syncRoot)
					{
						if (urlTable == null)
						{
							// Case-insensitive, although keys are lowercased anyway before use.
							urlTable = new Dictionary<string, ICmsUrlContext>(StringComparer.OrdinalIgnoreCase);
						}
					}
				}

				return urlTable;
			}
		}


		internal IDictionary<string, ICmsUrlContext> CachedServicesTable
		{
			get
			{
				if (cachedServicesTable == null)
				{
					lock (syncRoot)
					{
						if (cachedServicesTable == null)
						{
							cachedServicesTable = new Dictionary<string, ICmsUrlContext>(StringComparer.OrdinalIgnoreCase);
						}
					}
				}

				return cachedServicesTable;
			}
		}

		internal IDictionary<string, CmsSiteMapNode> ServicesTable
		{
			get
			{
				if (servicesTable == null)
				{
					lock (syncRoot)
					{
						if (servicesTable == null)
						{
							// Must stay a sorted dictionary with the reversed comparer, because
							// the service prefix scan depends on longest-first order.
							servicesTable = new SortedDictionary<string, CmsSiteMapNode>(new UrlServicesComparer());
						}
					}
				}

				return servicesTable;
			}
		}

		#endregion

		/// <summary>
		/// Creates a list of child nodes for a given parent
		/// </summary>
		/// <param name="parentNode"></param>
		/// <returns></returns>
		[Obsolete("This Method is deprecated")]
		protected virtual IList<SiteMapNode> GetCmsChildNodesCollection(SiteMapNode parentNode)
		{
			IList<SiteMapNode> nodes = new List<SiteMapNode>();

			ICollection pages = null;
			if (parentNode is CmsSiteMapRoot)
			{
				pages = manager.GetPages(Guid.Empty);
			}
			else if (parentNode is CmsSiteMapNode)
			{
				pages = manager.GetPages((parentNode as CmsSiteMapNode).PageID);
			}

			if (pages != null && pages.Count > 0)
			{
				SiteMapNode node;
				foreach (ICmsPage page in pages)
				{
					node = this.GetNode(page.ID, page);
					if (node != null)
					{
						nodes.Add(node);
					}
				}
			}

			return nodes;
		}

		/// <summary>
		/// Builds and caches the list of child nodes for a given parent.
		/// </summary>
		/// <param name="parentNode"></param>
		protected virtual IList<SiteMapNode> BuildChildNodes(SiteMapNode parentNode)
		{
			// Read without a lock first and checked again inside it; the Hashtable allows one
			// writer at a time while other threads read.
			IList<SiteMapNode> resultNodes = (IList<SiteMapNode>)ChildNodeCollectionTable[parentNode];
			if (resultNodes == null)
			{
				lock (syncRoot)
				{
					resultNodes = (IList<SiteMapNode>)ChildNodeCollectionTable[parentNode];
					if (resultNodes == null)
					{
						resultNodes = new List<SiteMapNode>();

						ICollection pages = null;
						if (parentNode is CmsSiteMapRoot)
						{
							pages = manager.GetPages(Guid.Empty);
						}
						else if (parentNode is CmsSiteMapNode)
						{
							pages = manager.GetPages((parentNode as CmsSiteMapNode).PageID);
						}

						if (pages != null && pages.Count > 0)
						{
							SiteMapNode node;
							foreach (ICmsPage page in pages)
							{
								node = this.GetNode(page.ID, page);
								if (node != null)
								{
									resultNodes.Add(node);
								}
							}
						}

						// An empty list is cached as well, so a parent with no children does not
						// query the store again.
						ChildNodeCollectionTable[parentNode] = resultNodes;
					}
				}
			}

			return resultNodes;
		}

		private CmsSiteMapNode CacheNode(ICmsPage page, CmsSiteMapNode parentNode)
		{
			this.EnsureCacheDependency();

			// Extra URLs are resolved in the same way and must resolve to the same absolute form
			// as page URLs for lookups to match.
			string url = VirtualPathUtility.ToAbsolute(page.StaticUrl);

			if (parentNode == null && page.Parent != null)
			{
				// Ancestors are cached first through recursion, so every node's parent is already
				// in KeyTable before the node itself is added.
				if (!this.KeyTable.TryGetValue(page.Parent.ID, out parentNode))
				{
					parentNode = this.CacheNode(page.Parent, null);
				}
			}

			url = url.ToLower();
			// A URL that is already cached is returned as it is; the cast gives null when the
			// entry is an extra URL context rather than a page node.
			if (this.UrlTable.ContainsKey(url))
			{
				return this.UrlTable[url] as CmsSiteMapNode;
			}


			string urlWithoutExtension = this.RemoveExtension(url);
			// A group page with no child pages gets no node, and is not recorded, so it is checked
			// again on every lookup.
			if (page.PageType == CmsPageType.Group && page.Pages.Count == 0)
			{
				return null;
			}

			CmsSiteMapNode resultNode = this.CreateSiteMapNode(page, parentNode, url);
			if (resultNode == null)
			{
				return null;
			}

			if (this.isLocalizationEnabled)
			{
				// Each language version adds its own localized data and services, keyed by the
				// shared URL without extension plus a separator.
				foreach (IPageContent languageVersion in page.LanguageVersions.Values)
				{
					resultNode.SetLocalizedData((ICmsPage)languageVersion);

					this.AddUrlServices((ICmsPage)languageVersion, resultNode, urlWithoutExtension + UrlHelper.PathSeparator);
				}
			}
			else
			{
				this.AddUrlServices(page, resultNode, urlWithoutExtension + UrlHelper.PathSeparator);
			}

			if (CmsUrlMappingManager.Enabled)
			{
				resultNode.SetMappingInfo(CmsUrlMappingManager.GetMappingInfo(this.RemoveExtension(page.StaticUrl.TrimStart(new char[] { '~', '/' }))));
			}

			// Add throws on a duplicate key; this relies on the ContainsKey checks above and on
			// callers that hold the lock.
			this.UrlTable.Add(url, resultNode);
			this.KeyTable.Add(page.ID, resultNode);
			//additional urls

			int i = 0;
			foreach (ICmsUrl additionalUrl in page.Urls)
			{
				var addUrl = VirtualPathUtility.ToAbsolute(additionalUrl.Url).ToLower();
				// An extra URL that is already taken, by another page or by a page URL, keeps its
				// first owner, but it can still become this node's default URL below.
				if (!this.UrlTable.ContainsKey(addUrl))
				{
					var additionalUrlContext = new CmsAdditionalUrlContext(resultNode, additionalUrl.QueryString);

					// A redirecting extra URL sends the visitor to the page's default URL unless
					// it is that URL itself.
					if (additionalUrl.Redirect && additionalUrl.ID != page.DefaultUrl.ID)
					{
						additionalUrlContext.Redirect = page.DefaultUrl.Url;
					}

					this.UrlTable.Add(addUrl, additionalUrlContext);
				}

				// The node's URL is switched to the extra URL at DefaultUrlIndex; the counter i
				// must advance for every entry, including skipped duplicates, to keep that index
				// aligned.
				if (resultNode.PageType == CmsPageType.ContentPage && page.DefaultUrlIndex == i)
				{
					resultNode.Url = addUrl;
				}

				i++;
			}

			return resultNode;
		}

		private void AddUrlServices(ICmsPage page, CmsSiteMapNode node, string key)
		{
			// Only published pages that contain a URL service register services, so drafts and
			// folders never capture path prefixes.
			if (page.PageType == CmsPageType.ContentPage && page.Status == PageStatus.Published && page.ContainsUrlSrvc)
			{
				node.UrlServices = page.GetRewriterServices();
				if (!this.ServicesTable.ContainsKey(key))
				{
					this.ServicesTable.Add(key, node);
				}
			}
		}

		/// <summary>
		/// Gives "/a/b" for "/a/b/c", the empty string for "/a" or a path with no slash, and appPath
		/// for an empty path.
		/// </summary>
		private string GetParentPath(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return appPath;
			}

			int index = path.LastIndexOf('/');
			if (index > 0)
			{
				return path.Substring(0, index);
			}
			return String.Empty;
		}

		private void EnsureCacheDependency()
		{
			if (cacheDependency == null)
			{
				cacheDependency = new AggregateCacheDependency();
				// This is called from CacheNode, whose callers hold the lock, so only one
				// dependency is created for each clear.
				cacheDependency.Add(new CacheDependency[] { new SiteMapCacheDependency(this) });

				this.OnCacheDependencyCreate(this.cacheDependency);
			}
		}

		/// <summary>
		/// Invoked when cache depedency is created.
		/// </summary>
		/// <param name="cacheDependency">The cache depedency.</param>
		protected virtual void OnCacheDependencyCreate(AggregateCacheDependency cacheDependency)
		{ }

		/// <summary>
		/// Gets a value indicating whether [lowercase urls].
		/// </summary>
		/// <value><c>true</c> if [lowercase urls]; otherwise, <c>false</c>.</value>
		public bool LowercaseUrls
		{
			get
			{
				return this.lowercaseUrls;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [use culture fallback].
		/// </summary>
		/// <value><c>true</c> if [use culture fallback]; otherwise, <c>false</c>.</value>
		public bool UseCultureFallback
		{
			get
			{
				return this.useCultureFallback;
			}
		}
	}
}
