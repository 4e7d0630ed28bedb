namespace Telerik.Cms.Web
{
	#region using directives

	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
	using System.IO;
	using System.Globalization;
	using System.Collections.Generic;

	using Telerik.Caching;
	using Telerik.Cms;
	using Telerik.Cms.Caching;
    using Telerik.Localization;
	using Telerik.Cms.Exceptions;
	using System.Web.Caching;

	#endregion

	/// <summary>
	/// Represents the base requested page for the user.
	/// </summary>
	public class InternalPage : CmsPageBase, ICmsEntryPoint
	{
		/// <summary>
		/// Null means output caching is off for this request. hasToBeCached is derived from it.
		/// </summary>
		private CacheDependency dependency;
		private CmsManager manager;
		private IList<ICacheableObject> cacheableControls;
		/// <summary>
		/// Makes sure the caching branch of Render runs at most once per page instance.
		/// </summary>
		private bool rendering;

		/// <summary>
		/// Gets the page mode in which the <see cref="pp:Telerik.Cms.Web.InternalPage"></see> class works.
		/// </summary>
		/// <value></value>
		public override CmsPageMode PageMode
		{
			get
			{
				return CmsPageMode.Live;
			}
		}

		/// <summary>
		/// Gets the manager instance responsible for getting all Cms instances.
		/// </summary>
		/// <value>cms module manager instance.</value>
		public virtual CmsManager Manager
		{
			get
			{
				if (manager == null)
				{
					manager = new CmsManager();
				}
				return manager;
			}
		}

		/// <summary>
		/// Gets the current page name.
		/// </summary>
		public string Name
		{
			get
			{
				if (this.CmsPage != null)
				{
					return this.CmsPage.Name;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Page.PreInit"></see> event at the beginning
		/// of page initialization.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> that contains event data.</param>
		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);

			// A missing URL context means no page matched this URL, so the request ends as a 404.
			ICmsUrlContext urlContext = (ICmsUrlContext)this.Context.Items["cmsurlcontext"];
			if (urlContext == null)
			{
				// the page for this url should have not been found, thus returning 404 here
				throw new HttpException(404, Resources.Messages.InvalidPageRequest);
			}

			// Falls back to GetPage when GetCmsPage finds nothing. The cast throws if the result
			// is not an ICmsPage.
			ICmsPage page = Manager.GetCmsPage(urlContext.PageID);
			if (page == null)
			{
				page = (ICmsPage)Manager.GetPage(urlContext.PageID);
				if (page == null)
				{
					// that's an uncommon case -> throw exception and continue with the 520 handling
                    throw new InvalidOperationException(Resources.Messages.E0000);
				}
			}

            // The language check applies only when localization is on and
            // strict language versions are enabled. A culture mismatch becomes a 404.
            if ((LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None) && Telerik.Cms.Configuration.ConfigHelper.Handler.UseStrictLanguageVersions &&
                !LocalizationHelper.GetPageCulture(page).Equals(CultureInfo.CurrentUICulture))
            {
                throw new NoPageLanguageVersionHttpException(page);
            }

			// MasterPageFile and Theme can only be assigned during PreInit or earlier, which is
			// why they are resolved here.
			string masterPageName = GetMasterPageName(page);
			if (string.IsNullOrEmpty(masterPageName))
			{
				// Dummy.master is the fallback when neither the page nor any template in its chain
				// names a master page.
				this.MasterPageFile = UrlHelper.SitefinityRoot + "Dummy.master";
			}
			else
			{
				this.MasterPageFile = UrlHelper.MasterPageFolder + masterPageName;
			}

			// setting the theme
			string theme = GetTheme(page);
			if (!string.IsNullOrEmpty(theme))
			{
				this.Theme = theme;
			}

			// setting main info for the page
			this.CmsPage = page;
			// CmsPage is assigned first so that overrides of SetPageSettings can read it.
			this.SetPageSettings(page);

		}

		/// <summary>
		/// Creates the page header information and loads the controls of the page and its template.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Relies on OnPreInit having set CmsPage. Without it, page is null here.
			ICmsPage page = this.CmsPage;

			this.SetTitle(page);

			if (!string.IsNullOrEmpty(page.Description))
			{
				this.Header.Controls.Add(CmsHelper.CreateMeta("Description", page.Description));
			}

			if (!string.IsNullOrEmpty(page.Keywords))
			{
				this.Header.Controls.Add(CmsHelper.CreateMeta("Keywords", page.Keywords));
			}

			if (page.Template == null)
			{
				// A page without a template drops every existing child control. It shows a custom
				// ControlTemplates ascx if one exists on disk, otherwise the built-in message.
				this.Controls.Clear();
				string expectedTemplatePath = this.ResolveUrl(UrlHelper.SitefinityRoot + "ControlTemplates/NoTemplateTemplate.ascx");
				ITemplate noTemplateTemplate;
                if (File.Exists(MapPath(expectedTemplatePath)))
				{
                    noTemplateTemplate = Page.LoadTemplate(expectedTemplatePath);
				}
				else
				{
					noTemplateTemplate = new NoTemplateTemplate();
				}

				noTemplateTemplate.InstantiateIn(this);
			}
			else
			{
				// InitializeCache must come before AddPageControls, because hasToBeCached decides
				// whether cacheable controls are collected.
				this.InitializeCache();
				this.AddHeaderControls(page);
				this.AddPageControls(page, CmsHelper.FindContentPlaceHolders(this.Master));
			}
		}

		/// <summary>
		/// Sets the page specific settings.
		/// use overridde instead of page settings methods in the base pages.
		/// </summary>
		/// <param name="cmsPage">The cms page.</param>
		protected virtual void SetPageSettings(ICmsPage cmsPage)
		{
			if (cmsPage.DisableViewState)
			{
				this.EnableViewState= false;
			}
		}

		/// <summary>
		/// Gets the name of the master page.
		/// </summary>
		/// <param name="pageContent">Content of the page.</param>
		/// <returns>The name of the master page.</returns>
		protected virtual string GetMasterPageName(IPageContent pageContent)
		{
			// Walks the page, then its template, then that template's template, and so on. The
			// first non-empty value wins. The walk ends when Template is null.
			if (pageContent != null)
			{
				if (!string.IsNullOrEmpty(pageContent.MasterPage))
				{
					return pageContent.MasterPage;
				}
				else
				{
					return GetMasterPageName(pageContent.Template);
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets the name of the theme.
		/// </summary>
		/// <param name="pageContent">Content of the page.</param>
		/// <returns></returns>
		protected virtual string GetTheme(IPageContent pageContent)
		{
			if (pageContent != null)
			{
				if (!string.IsNullOrEmpty(pageContent.Theme))
				{
					return pageContent.Theme;
				}
				else
				{
					return this.GetTheme(pageContent.Template);
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Sets the page title.
		/// </summary>
		/// <param name="page">The Cms page.</param>
		protected virtual void SetTitle(ICmsPage page)
		{
			// The page title wins. Otherwise the menu name is used, but only if the header has no
			// title yet. Encoding is off unless HtmlEncodeTitle is overridden.
			if (!string.IsNullOrEmpty(page.Title))
			{
				this.Title = this.HtmlEncodeTitle ? this.Page.Server.HtmlEncode(page.Title) : page.Title;
			}
			else
			{
				if (this.Header != null && string.IsNullOrEmpty(this.Header.Title))
				{
					this.Header.Title = this.HtmlEncodeTitle ? this.Page.Server.HtmlEncode(page.MenuName) : page.MenuName;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether [HTML encode title].
		/// </summary>
		/// <value><c>true</c> if [HTML encode title]; otherwise, <c>false</c>.</value>
		protected virtual bool HtmlEncodeTitle
		{ 
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Adds the header controls.
		/// </summary>
		/// <param name="page">The page.</param>
		protected virtual void AddHeaderControls(IPage page)
		{
			if (page == null)
			{
				return;
			}

			// Only an ICmsPage recurses into its template. As a result, the template's header
			// controls are added before the page's own.
			if (page is ICmsPage)
			{
				this.AddHeaderControls(page.Template);
			}

			foreach (IHeaderControl headerControl in page.HeaderControls)
			{
				this.Header.Controls.Add(headerControl.LoadControl());
			}
		}

		/// <summary>
		/// Adds the page controls.
		/// </summary>
		/// <param name="pageContent">Content of the page.</param>
		/// <param name="placeHolders">The place holders.</param>
		protected virtual void AddPageControls(IPageContent pageContent, Dictionary<string, ContentPlaceHolder> placeHolders)
		{
			if (pageContent == null)
			{
				return;
			}

			// Template controls are added before the page's own controls, so template content
			// comes first in each placeholder.
			if (pageContent is ICmsPage)
			{
				this.AddPageControls(pageContent.Template, placeHolders);
			}

			ContentPlaceHolder container;
			Control control;
			foreach (ICmsWebControl webControl in pageContent.Controls)
			{
				// The container ID is lowercased before lookup. A control whose container is not
				// found in the master is skipped without error.
				if (placeHolders.TryGetValue(webControl.ContainerID.ToLower(), out container))
				{
					control = CmsHelper.LoadWebControl(webControl, this);
					if (control is ICacheableObject)
					{
						// Cacheable controls are collected only when a page dependency exists.
						// Their dependencies are merged in at render time.
						if (this.hasToBeCached)
						{
							if (cacheableControls == null)
							{
								cacheableControls = new List<ICacheableObject>();
							}
							cacheableControls.Add((ICacheableObject)control);
						}
					}
					container.Controls.Add(control);
				}
			}
		}

		/// <summary>
		/// Intializes the cache dependency to be used for the page output cache.
		/// </summary>
		protected virtual void InitializeCache()
		{
			ICmsPage currentPage = this.CmsPage;

			// Output caching applies only to GET requests from non-crawlers, for pages that
			// require caching, when the caching mode is not None.
			if (currentPage != null
				&& currentPage.RequireCaching
				&& this.Manager.CachingMode != OutputCachingMode.None
				&& !CmsContext.IsRequestCrawler(this.Context)
				&& this.Context.Request.HttpMethod == "GET")
			{
                this.dependency = CreateBaseCacheDependency(currentPage);
			}
		}

		/// <summary>
		/// Creates the base cache dependency.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <returns></returns>
		protected virtual CacheDependency CreateBaseCacheDependency(ICmsPage page)
		{
			// The page entry is invalidated by publish, update, parent change, deletion or
			// language-version deletion. Template publish and update are added when a template
			// exists.
			CacheDependency pageDependency = new CmsPageCacheDependency(page.ID, "Publish", "UpdatePage", "ParentChanged", "DeletePage", "DeleteLanguageVersion");
			if (page.Template != null)
			{
				AggregateCacheDependency aggregate = new AggregateCacheDependency();
				CacheDependency templateDependency = new CmsTemplateCacheDependency(page.Template.ID, "Publish", "UpdateTemplate");
				aggregate.Add(pageDependency, templateDependency);
				return aggregate;
			}
			return pageDependency;
		}

		/// <summary>
		/// Gets a value indicating whether this page has to be cached.
		/// </summary>
		/// <value><c>true</c> if has to be cached; otherwise, <c>false</c>.</value>
		protected virtual bool hasToBeCached
		{
			get
			{
				return (this.dependency != null);
			}
		}

		/// <summary>
		/// Add cache dependency.
		/// </summary>
		/// <param name="dependencies">Dependencies to add.</param>
		protected void AddCacheDependency(CacheDependency[] dependencies)
		{
			// Does nothing when caching is off or when there is nothing to add. A single
			// dependency is first wrapped in an aggregate so more can be appended.
			if (this.dependency != null && dependencies != null && dependencies.Length > 0)
			{
				AggregateCacheDependency aggregate = dependency as AggregateCacheDependency;
				if (aggregate == null)
				{
					aggregate = new AggregateCacheDependency();
					aggregate.Add(this.dependency);
					this.dependency = aggregate;
				}
				aggregate.Add(dependencies);
			}
		}

		/// <summary>
		/// Appends external cache dependencies.
		/// </summary>
		private void EnsureExternalCacheDependency()
		{
			// Merges each cacheable control's dependencies into the page dependency. This must run
			// before the output is stored.
			if (this.dependency != null && this.cacheableControls != null && this.cacheableControls.Count > 0)
			{
				foreach (ICacheableObject cacheable in cacheableControls)
				{
					this.AddCacheDependency(cacheable.GetDependencies());
				}

				// clearing in order to prevent stats collection on each request without caching
				this.cacheableControls = null;
			}
		}

		/// <summary>
		/// Renders the control to the specified HTML writer.
		/// </summary>
		/// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"></see> object that receives the control content.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// add metainformation indicating the CMS version and product
			// must happen before rendering the page, because it may be cached
			this.Header.Controls.Add(CmsHelper.CreateMeta("Generator", CmsHelper.ProductFullVersion));

			// The Generator meta tag above is added on every call. The caching branch runs only
			// once and only when a dependency exists.
			if (!this.rendering && this.hasToBeCached)
			{
				this.rendering = true;
				this.EnsureExternalCacheDependency();
				ICacheSettings settings = this.CmsPage.CacheSettings;
				// Provider mode renders to a string, stores it under the lowercased raw URL, and then
				// writes it out. "/A.aspx" and "/a.aspx" share one entry.
				if (this.Manager.CachingMode == OutputCachingMode.Provider)
				{
					// if Provider mode -> add to cache and display.
                    HtmlTextWriter internalWriter = new HtmlTextWriter(new System.IO.StringWriter());
                    base.Render(internalWriter);
                    string output = internalWriter.InnerWriter.ToString();
					this.Manager.Cache.Insert(HttpContext.Current.Request.RawUrl.ToLower(), new CachedItem(output), this.dependency, settings);
					Telerik.Caching.OutputCache.RegisterCache(this.Manager.Cache);
					writer.Write(output);
                    return;
				}
				if (settings == null)
				{
					// In ASP.NET mode, default settings are used when the page has none of its
					// own.
					settings = this.Manager.Cache.CreateCacheSettings();
				}
				this.SetAspNetCachebility(this.dependency, settings);
				base.Render(writer);
				return;
			}
			
			base.Render(writer);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Page.Unload"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnUnload(EventArgs e)
		{
			// When having a caching enabled, we force a rewrite of the path to make sure the response would be cached.
			if (this.hasToBeCached && this.Manager.CachingMode == OutputCachingMode.AspNet)
			{
				this.Context.RewritePath(UrlHelper.PublicEntryPoint, false);
			}

			base.OnUnload(e);
		}

		/// <summary>
		/// Sets the Asp.Net cachebility.
		/// </summary>
		/// <param name="dependency">The dependency.</param>
		/// <param name="cacheSettings">The settings.</param>
		protected virtual void SetAspNetCachebility(CacheDependency dependency, ICacheSettings cacheSettings)
		{
			// For example, a Duration of 60 sets the expiry to now plus 60 seconds and max-age to
			// 60 seconds. Query parameters are ignored and variation goes through the "cms" custom
			// string.
			Response.Cache.SetCacheability(HttpCacheability.Server);

			if (cacheSettings != null)
			{
				this.Response.Cache.SetExpires(DateTime.Now.AddSeconds(cacheSettings.Duration));
				this.Response.Cache.SetMaxAge(new TimeSpan(0, 0, cacheSettings.Duration));
				this.Response.Cache.SetValidUntilExpires(true);
				if (cacheSettings.SlidingExpiration)
				{
					this.Response.Cache.SetSlidingExpiration(true);
					this.Response.Cache.SetETagFromFileDependencies();
				}
			}
			// Varies by "cms" and by no parameter; InitOutputCache also marks the response for the
			// output cache, which Mono's output cache module needs.
			this.InitOutputCache(cacheSettings == null ? 0 : cacheSettings.Duration, null, "cms", System.Web.UI.OutputCacheLocation.Server, "none");
			try
			{
				this.Response.AddCacheDependency(dependency);
			}
			catch (NotImplementedException)
			{
				// Mono keeps no dependency with cached output, so each hit checks it instead.
				this.Response.Cache.AddValidationCallback(delegate(HttpContext context, object data, ref HttpValidationStatus status)
				{
					status = ((CacheDependency)data).HasChanged ? HttpValidationStatus.Invalid : HttpValidationStatus.Valid;
				}, dependency);
			}
			// This is the only place that sets the flag, so AllowCacheSubstitution is true only
			// after the ASP.NET caching path has run.
			allowCacheSubstitution = true;
		}

		/// <summary>
		/// Gets a value indicating whether there's chached content that will use cache substitution.
		/// </summary>
		/// <value>
		/// <c>true</c> if page.ashx (Asp.Net) caching will be used; otherwise, <c>false</c>.
		/// </value>
		public bool AllowCacheSubstitution
		{ 
			get
			{
				return allowCacheSubstitution;
			}
		}

		/// <summary>
		/// Flag whether the asp.net cache substitution is allowed.
		/// </summary>
		protected bool allowCacheSubstitution;

		#region Template for no-template pages

		/// <summary>
		/// Class containcing the default template for pages with empty <see cref="IPage.Template"/> property.
		/// </summary>
		private class NoTemplateTemplate : ITemplate
		{
			/// <summary>
			/// When implemented by a class, defines the 
			/// <see cref="T:System.Web.UI.Control"></see> object that child controls and
			/// templates belong to. These child controls are in turn defined within an inline
			/// template.
			/// </summary>
			/// <param name="container">
			/// The <see cref="T:System.Web.UI.Control"></see> object to contain the instances of
			/// controls from the inline template.
			/// </param>
			public void InstantiateIn(Control container)
			{
				// Produces div.mess > p.head > strong. InnerText HTML-encodes the message.
				HtmlGenericControl div = new HtmlGenericControl("div");
				div.Attributes.Add("class", "mess");
				container.Controls.Add(div);

				HtmlGenericControl p = new HtmlGenericControl("p");
				p.Attributes.Add("class", "head");
				div.Controls.Add(p);

				HtmlGenericControl strong = new HtmlGenericControl("strong");
				strong.InnerText = Resources.Messages.UnderConstruction;
				p.Controls.Add(strong);
			}
		}

		#endregion
	}
}
