namespace Telerik.Cms
{
	using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using System.ComponentModel;
	using System.IO;
	using System.Security.Permissions;
	using System.Web;
    using System.Web.UI;
    using System.Xml;
	using System.Reflection;

    using Telerik;
	using Telerik.Caching;
	using Telerik.Cms.Configuration;
    using Telerik.Cms.Resources;
	using Telerik.Cms.Security;
	using Telerik.Security;
	using Telerik.Framework;
	using Telerik.Utilities;
	using Telerik.Utilities.Reflection;
	using Telerik.Workflow;
	using System.Configuration;

	/// <summary>
	/// This class exposes the methods for managing of CMS web site pages, templates and CMS specific data contained in the web site configuration file.
	/// </summary>
	public class CmsManager : ManagerBase<CmsProvider>
	{
		/// <summary>
		/// Read once per application domain from the licence file, using the current HTTP request
		/// to resolve its path, so a changed licence file is only picked up after a restart.
		/// </summary>
		private static readonly string[] licensedDomains = GetLicensedDomains();
		
		/// <summary>
		/// Instantiates a new instance of the class with the default provider configured in the web site configuration file.
		/// </summary>
		public CmsManager()
			: this(string.Empty)
		{
		}

		/// <summary>
		/// Instantiates a new instance of the class with the provider configured in the web site configuration file having 
		/// the specified name.
		/// </summary>
		/// <param name="providerName">The specified provider name.</param>
		public CmsManager(string providerName)
			: base(providerName)
		{
		}

		#region Public Properties

		/// <summary>
		/// Gets the value of the  property.
		/// The property defines whether the page versions will be tracked.
		/// </summary>
		public bool AllowPageHistory
		{
			get
			{
				return this.Provider.AllowPageHistory;
			}
		}

		/// <summary>
		/// Gets the value of the  property.
		/// The property defines whether the pages will go through an approval process before publishing.
		/// </summary>
		public bool AllowPageWorkflow
		{
			get
			{
				return this.Provider.AllowPageWorkflow;
			}
		}

		/// <summary>
		/// Note: This property is obsolete. Use Cache.Provider.Name instead.
		/// Gets the value of the  property.
		/// The property defines the name of the caching provider that is used for caching pages.
		/// </summary>
        [Obsolete("Use Cache.Provider.Name instead")]
		public string CachingProviderName
		{
			get
			{
                if (this.Provider.Cache != null)
                {
                    return this.Provider.Cache.Provider.Name;
                }

                return this.CachingMode.ToString();
			}
		}

		/// <summary>
		/// Gets the value of the  property.
		/// Defines how the pages that are rendered through Telerik CMS will be cached.
		/// </summary>
		public OutputCachingMode CachingMode
		{
			get
			{
				return this.Provider.CachingMode;
			}
		}

        /// <summary>
        /// Gets the value of the  property.
        /// Defines a Cache manager used to propagate cache if changes is performed on some page.
        /// </summary>
        public CachingManager Cache
        {
            get
            {
                return this.Provider.Cache;
            }
        }

        /// <summary>
        /// Gets the value of the  property.
        /// Defines a security manager used to propagate security information, if Page services will be used.
        /// </summary>
        public SecurityManager SecurityManager
        {
            get
            {
                return this.Provider.SecurityManager;
            }
        }

		/// <summary>
		/// Gets the dictionary of rights for the currently configured CMS services.
		/// </summary>
        public static Dictionary<string, ServicesPermissions> SecurityRoots
        {
            get
            {
                // Lazily built without a lock; two concurrent first calls may each build the
                // dictionary, and the last assignment wins.
                if (securityRoots == null)
                {
                    Dictionary<string, ServicesPermissions> roots = new Dictionary<string, ServicesPermissions>(ServiceHost.GetServiceModules().Count);

                    // Load all service modules that we've got
                    foreach (IWebModule module in ServiceHost.GetServiceModules())
                        roots.Add(module.GetType().FullName, new ServicesPermissions(module.GetType()));
                    securityRoots = roots;
                }
                return securityRoots;
            }
        }
		#endregion // Public Properties

		#region Public methods

		/// <summary>
		/// Sets the specified page as a homepage.
		/// Note: A page can be set as a home page only if the RepeatableByLang property is set to false.
		/// </summary> 
		/// <param name="pageId">The specified page id.</param>
		public void SetHomePage(Guid pageId)
		{
			this.SetHomePage((ICmsPage)this.GetPage(pageId));
		}

		/// <summary>
		/// Creates a page with the specified name.
		/// </summary>
		/// <param name="name">The specified page name.</param>
		/// <returns>Returns the created page.</returns>
		public ICmsPage CreatePage(string name)
		{
			return this.CreatePage(name, Guid.Empty);
		}

		/// <summary>
		/// Creates a page with the specified name having a defined parent.
		/// </summary>
		/// <param name="name">The specified page name.</param>
		/// <param name="parentId">The specified parent id.</param>
		/// <returns>Returns the created page.</returns>
		public ICmsPage CreatePage(string name, Guid parentId)
		{
			return this.Provider.CreatePage(name, parentId);
		}

		/// <summary>
		/// Creates a copy of the specified page with the specified name.
		/// For each lanaguge version of the original page a language version is copied.
		/// The new language versions have the original language versions name.
		/// </summary>
		/// <param name="page">The specified page.</param>
		/// <param name="pageName">The specified name of the created page.</param>
		/// <returns>Returns the created page.</returns>
		public ICmsPage DuplicatePage(ICmsPage page, string pageName)
		{
			return this.DuplicatePage(page, pageName, false);
		}

		/// <summary>
		/// Creates a copy of the specified page with the specified name and with option to include all child pages.
		/// For each lanaguge version of the original page a language version is copied.
		/// The new language versions have the original language versions name.
		/// </summary>
		/// <param name="page">The specified page.</param>
		/// <param name="pageName">The specified name of the created page.</param>
		/// <param name="recursive">A Boolean value that defines whether including the child pages.</param>
		/// <returns>Returns the created page.</returns>
		public ICmsPage DuplicatePage(ICmsPage page, string pageName, bool recursive)
		{
			return this.DuplicatePage(page, pageName, recursive, page.ParentID);
		}

		public ICmsPage DuplicatePage(ICmsPage page, string pageName, bool recursive, Guid parentId)
		{
			return this.Provider.DuplicatePage(page, pageName, recursive, parentId);
		}

		/// <summary>
		/// Creates a new template with the specified name.
		/// </summary>
		/// <param name="name">The specified template name.</param>
		/// <returns>Returns the created template.</returns>
		public IPageTemplate CreateTemplate(string name)
		{
			return this.Provider.CreateTemplate(name);
		}

		/// <summary>
		/// Create a copy of the specified page template with with the specified name.
		/// </summary>
		/// <param name="template">The specified page template.</param>
		/// <returns>Returns the created page template.</returns>
		public IPageTemplate DuplicateTemplate(IPageTemplate template)
		{
			return this.Provider.DuplicateTemplate(template);
		}

		/// <summary>
		/// Sets the specified page as a homepage.
		/// Note: A page can be set as a home page only if the RepeatableByLang property is set to false.
		/// </summary> 
		/// <param name="page">The specified page.</param>
		public void SetHomePage(ICmsPage page)
		{
			this.Provider.SetHomePage(page);
		}

		/// <summary>
		/// Gets the root page for the CMS based web sites.
		/// The root page contains all top-level pages within the web site.
		/// </summary>
		/// <returns>Returns the root page for the CMS based web sites.</returns>
		public IRootPage GetRootPage()
		{
			IRootPage rootPage = this.Provider.GetRootPage();
		
			// The root page is created on first request when none exists, so this getter may write
			// to the store.
			if (rootPage == null)
			{
				rootPage = this.Provider.CreateRootPage();
			}
			return rootPage;
		}

		/// <summary>
		/// Assigns the specified value to the specified variable.
		/// Note that the possible variables are names of the properties of the Telerik.Cms.Data.WebSettings object.
		/// </summary>
		/// <param name="name">The name of the variable.</param> 
		/// <param name="value">The value that will be set.</param>
		public void SetVariable(Variables name, string value)
		{
			this.SetVariable(name.ToString(), value);
		}

        /// <summary>
        /// Gets the value of the specified variable.
        /// Note that the possible variables are names of the properties of the Telerik.Cms.Data.WebSettings object.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        public string GetVariable(Variables name)
        {
            return this.GetVariable(name.ToString());
        }

		/// <summary>
		/// Assigns the specified value to the specified variable.
		/// </summary>
		/// <param name="name">The name of the variable.</param> 
		/// <param name="value">The value that will be set.</param>
		public void SetVariable(string name, string value)
		{
			this.Provider.SetVariable(name, value);
		}

        /// <summary>
        /// Gets the value of the specified variable.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        public string GetVariable(string name)
        {
            return this.Provider.GetVariable(name);
        }

		/// <summary>
		/// Gets a list with all URLs of the pages that belong to the specified Cms web site.
		/// </summary> 
		/// <returns>Returns a list with all URLs of the pages that belong to the specified Cms web site.</returns>
		public IList GetUrls()
		{
            return this.Provider.GetUrls();
		}

		/// <summary>
		/// Gets the page with the specified id.
		/// </summary>
		/// <param name="id">The specified page id.</param>
		/// <returns>Returns the page with the specified id.</returns>
		public IPage GetPage(Guid id)
		{
			return this.Provider.GetPage(id, false);
		}

        internal ICmsPage GetCmsPage(Guid id)
        {
            return this.Provider.GetCmsPage(id );
        }

		/// <summary>
		/// Gets the page with the specified id.
		/// </summary>
		/// <param name="id">The specified page id.</param>
		/// <param name="forEdit">Defines whether to change the page settings.</param>
		/// <returns>Returns the page with the specified id.</returns>
		public IPage GetPage(Guid id, bool forEdit)
		{
			return this.Provider.GetPage(id, forEdit); 
		}

		/// <summary>
		/// Gets the child page with the specified name.
		/// </summary>
		/// <param name="parentId">The id of the parent page.</param>
		/// <param name="pageName">The name of the page.</param>
		/// <returns>Returns the child page with the specified name.</returns>
		public IPage GetChildPageByName(Guid parentId, string pageName)
		{
			return this.Provider.GetChildPageByName(parentId, pageName);
		}

		/// <summary>
		/// Gets the alternative Page for the specified URL.
		/// </summary>
		/// <param name="url">The specified URL.</param>
		/// <returns>Returns the alternative Page.</returns>
		public IPage GetPageByAdditionalUrl(string url)
		{
			return this.Provider.GetPageByAdditionalUrl(url);
		}

		/// <summary>
		/// Gets the page template with the specified id.
		/// </summary>
		/// <param name="id">The specified template id.</param>
		/// <returns>Returns the page template with the specifed id.</returns>
		public IPageTemplate GetTemplate(Guid id)
		{
			return (IPageTemplate)this.Provider.GetPage(id, false);
		}

		/// <summary>
		/// Gets the page template with the specified id.
		/// </summary>
		/// <param name="id">The specified template id.</param>
		/// <param name="forEdit">Defines whether to change the page settings.</param>
		/// <returns>Returns the page template with the specifed id.</returns>
		public IPageTemplate GetTemplate(Guid id, bool forEdit)
		{
			return (IPageTemplate)this.Provider.GetPage(id, forEdit);
		}

		/// <summary>
		/// Gets the page template with the specified name.
		/// </summary>
		/// <param name="name">The specified template name.</param>
		/// <returns>Returns the page template with the specified name.</returns>
		public IPageTemplate GetTemplate(string name)
		{
            return this.Provider.GetTemplate(name);
		}

		/// <summary>
		/// Gets the list of page heders of all pages of the specified Cms web site.
		/// </summary> 
		/// <returns>Returns the list of page heders of all pages of the specified Cms web site.</returns>
		public IList GetPages()
		{
            return this.Provider.GetPages();
		}

		/// <summary>
		/// Gets the list of page headers of all child pages of the page who's id is specified.
		/// </summary>
		/// <param name="parentId">The parent page id.</param>
		/// <returns>Returns the list of page headers of all child pages of the page who's id is specified.</returns>
		public IList GetPages(Guid parentId)
		{
			return this.Provider.GetPages(parentId);
		}

		/// <summary>
		/// Gets the control with the specified id.
		/// </summary>
		/// <param name="id">The specified control id.</param> 
		/// <returns>Returns the control with the specified id.</returns>
		public ICmsWebControl GetControl(Guid id)
		{
			return this.GetControl(id, false);
		}

		/// <summary>
		/// Gets the control with the specified id.
		/// </summary>
		/// <param name="id">The specified control id.</param> 
		/// <param name="forEdit">Defines whether to change the control settings.</param>		/// <returns>Returns the control with the specified id.</returns>
		public ICmsWebControl GetControl(Guid id, bool forEdit)
		{
			return this.Provider.GetControl(id, forEdit);
		}

		/// <summary>
		/// Saves the specified control.
		/// </summary>
		/// <param name="control">The specified control.</param>	
		public void SaveControl(ICmsWebControl control)
		{
			this.Provider.SaveControl(control);
		}

		/// <summary>
		/// Gets the list of control definitions with the specified type name.
		/// </summary>
		/// <param name="typeName">The name of the control definitions.</param>
		/// <param name="isAscx">Defines whether the control is a user control or custom control.</param> 
		/// <returns>Returns the list of control definitions with the specified type name.</returns>
		public IList GetControls(string typeName, bool isAscx)
		{
			return this.Provider.GetControls(typeName, isAscx);
		}

		/// <summary>
		/// Saves the specified page.
		/// </summary>
		/// <param name="page">The specified page.</param>	
		public void SavePage(IPage page)
		{
			this.Provider.SavePage(page);
		}

		/// <summary>
		/// Saves the specified page template.
		/// </summary> 
		/// <param name="template">The specified page template.</param>	
		public void SaveTemplate(IPageTemplate template)
		{
			this.Provider.SavePage(template);
		}

		/// <summary>
		/// Deletes the page with the specified id.
		/// </summary>
		/// <param name="pageId">The specified page id.</param>
		public void DeletePage(Guid pageId)
		{
			this.Provider.DeletePage(pageId);
		}

		/// <summary>
		/// Deletes the specified page with all its language versions and child pages.
		/// </summary> 
		/// <param name="page">The specified page.</param>	
		public void DeletePage(IPage page)
		{
			this.Provider.DeletePage(page);
		}

		/// <summary>
		/// Deletes the page template with the specified id.
		/// </summary>
		/// <param name="templateId">The specified page template id.</param>
		public void DeleteTemplate(Guid templateId)
		{
			this.Provider.DeletePage(templateId);
		}

		/// <summary>
		/// Deletes the specified page template with all its language versions.
		/// </summary> 
		/// <param name="template">The specified page template.</param>	
		public void DeleteTemplate(IPageTemplate template)
		{
			this.Provider.DeletePage(template);
		}

		/// <summary>
		/// Sets the specified parent page as a parent page for the specified child page.
		/// </summary>
		/// <param name="childId">The specified child page id.</param>
		/// <param name="parentId">The specified parent page id.</param>
		public void SetParent(Guid childId, Guid parentId)
		{
			// An ordinal of -1 is passed when no position is given.
			this.Provider.SetParent(childId, parentId, -1);
		}

		/// <summary>
		/// Sets the specified parent page as a parent page for the specified child page placing the child page with the specified ordinal.
		/// </summary>
		/// <param name="childId">The specified child page id.</param>
		/// <param name="parentId">The specified parent page id.</param>
		/// <param name="ordinal">The specified child page ordinal.</param>
		public void SetParent(Guid childId, Guid parentId, int ordinal)
		{
			this.Provider.SetParent(childId, parentId, ordinal);
		}

		/// <summary> 
		/// Sets the specified parent page as a parent page for the specified child page.
		/// </summary>
		/// <param name="child">The specified child page.</param>
		/// <param name="parent">The specified parent page.</param>
		public void SetParent(ICmsPage child, ICmsPage parent)
		{
			this.Provider.SetParent(child, parent, -1);
		}

		/// <summary>
		/// Sets the specified parent page as a parent page for the specified child page placing the child page with the specified ordinal.
		/// </summary>
		/// <param name="child">The specified child page.</param>
		/// <param name="parent">The specified parent page.</param>
		/// <param name="ordinal">The specified child page ordinal.</param>
		public void SetParent(ICmsPage child, ICmsPage parent, int ordinal)
		{
			this.Provider.SetParent(child, parent, ordinal);
		}

		/// <summary>
		/// Sets the specified child page set the specified position.
		/// </summary>
		/// <param name="pageId">The specified child page id.</param>
		/// <param name="ordinal">The specified child page.</param>
		public void SetPageOrdinal(Guid pageId, int ordinal)
		{
			this.Provider.SetPageOrdinal(pageId, ordinal);
		}

		/// <summary>
		/// Sets the specified child page set the specified position.
		/// </summary>
		/// <param name="page">The specified child page.</param>
		/// <param name="ordinal">The specified child page.</param>
		public void SetPageOrdinal(ICmsPage page, int ordinal)
		{
			this.Provider.SetPageOrdinal(page, ordinal);
		}

		/// <summary>
		/// Gets the list of page header of all page templates in the specified Cms web site.
		/// </summary> 
		/// <returns>Returns the list of page header of all page templates in the specified Cms web site.</returns>
		public IList GetTemplates()
		{
			return this.Provider.GetTemplates();
		}

		/// <summary>
		/// Returns the set of rights, requested by the specified Telerik CMS service (agent).
		/// </summary>
		/// <param name="serviceType">The type of the requesting service.</param>
		/// <returns>A ServicesPermission object, containing the service's rights.</returns>
		public ServicesPermission GetServicePermission(Type serviceType)
		{
			// Throws KeyNotFoundException when the type is not one of the service modules loaded
			// into SecurityRoots.
			return new ServicesPermission(SecurityRoots[serviceType.FullName]);
		}

		/// <summary>
		/// Returns the set of rights, requested by the specified Telerik CMS service (agent), filtering the request with the specified mask.
		/// </summary>
		/// <param name="serviceType">The type of the requesting service.</param>
		/// <param name="requestRights">A mask of the rights that the service requests.</param>
		/// <returns>A ServicesPermission object, containing the service's rights.</returns>
		public ServicesPermission GetServicePermission(Type serviceType, int requestRights)
		{
			return new ServicesPermission(SecurityRoots[serviceType.FullName], requestRights);
		}

        internal ICmsPage GetPageLanguageVersion(Guid pageID, int langID)
        {
            return this.Provider.GetPageLanguageVersion(pageID, langID);
        }

        internal ICmsPage GetPageByWorkflow(Guid workflowID)
        {
            return this.Provider.GetPageByWorkflow(workflowID);
        }
        #endregion // Public Methods

        #region Overrides

        /// <summary>
        /// Gets the name of the default data provider.
        /// </summary>
        public override string DefaultProvider
        {
            get
            {
                return ConfigHelper.Handler.DefaultProvider;
            }
        }

        /// <summary>
        /// Gets the Providers collection.
        /// </summary>
        protected override System.Configuration.ProviderSettingsCollection ProvidersSettings
        {
            get
            {
                return ConfigHelper.Handler.Providers;
            }
        }

		public override string ModuleName
		{
			get { return ("Cms"); }
		} 
		
		#endregion // Overrides

		#region Support methods
		/// <summary>
		/// Gets pages from a specified row position by a defined number of rows per page according to the specified by a defined field for sort and sort direction.
		/// The total number of return rows is also returned.
		/// </summary>
		/// <param name="from">The specified row position.</param>
		/// <param name="maxRows">Specifies how many rows to return.</param>
		/// <param name="sortExpr">The resulting template according to this field value.</param>
		/// <param name="sortDirection">The resulting template according to this direction.</param>
		/// <param name="totalRows">Outputs the total number of rows.</param>
		/// <returns>The returned list with templates.</returns>
		public IList GetTemplates(int from, int maxRows, string sortExpr, ListSortDirection sortDirection, out int totalRows)
		{
			ArrayList pageList = new ArrayList();
			foreach (IPageTemplate template in GetTemplates())
			{
				pageList.Add(new CmsTemplateInfo(template));
			}
			totalRows = pageList.Count;
			// totalRows is the count before paging, so callers see the full number of templates,
			// not the size of the returned slice.
			return this.GetSortedRangedItems(pageList, from, maxRows, sortExpr, sortDirection);
		}

		/// <summary>
		/// Gets pages from a specified row position by a defined number of rows per page according to the specified by a defined field for sort and sort direction.
		/// The total number of return rows is also returned.
		/// </summary>
		/// <param name="from">The specified row position.</param>
		/// <param name="maxRows">Specifies how many rows to return.</param>
		/// <param name="sortExpr">The resulting pages according to this field setting.</param>
		/// <param name="sortDirection">The resulting pages according to this direction.</param>
		/// <param name="totalRows">Outputs the total number of rows.</param>
		/// <returns>The returned list with pages.</returns>
		public IList GetPages(int from, int maxRows, string sortExpr, ListSortDirection sortDirection, out int totalRows)
		{
			return GetPages(from, maxRows, sortExpr, sortDirection, null, out totalRows);
		}

		/// <summary>
		/// Gets pages from a specified row position by a defined number of rows per page according to the specified by a defined field for sort and sort direction.
		/// The total number of return rows is also returned.
		/// </summary>
		/// <param name="from">The specified row position.</param>
		/// <param name="maxRows">Specifies how many rows to return.</param>
		/// <param name="sortExpr">The resulting pages according to this field setting.</param>
		/// <param name="sortDirection">The resulting pages according to this direction.</param>
		/// <param name="filter">The resulting list of conditions.</param>
		/// <param name="totalRows">Outputs the total number of rows.</param>
		/// <returns>The returned list with pages.</returns>
		public IList GetPages(int from, int maxRows, string sortExpr, ListSortDirection sortDirection, IList<CmsQueryCondition> filter, out int totalRows)
		{
			// The provider receives a clause like "Name ASC" or "DateModified DESC"; an empty or
			// null expression is passed through unsorted.
			if (!string.IsNullOrEmpty(sortExpr))
			{
				sortExpr = sortExpr + " " + ((sortDirection == ListSortDirection.Ascending) ? "ASC" : "DESC");
			}
			// Zero or negative maxRows means the default page size of 100, unlike
			// GetSortedRangedItems where a negative value returns every row.
			if (maxRows <= 0)
			{
				maxRows = 100;
			}

			ArrayList pageList = new ArrayList();
			// Paging and sorting are done by the provider, which also sets totalRows.
			foreach (ICmsPage page in this.Provider.GetAllPages(from, maxRows, sortExpr, filter, out totalRows))
			{
				pageList.Add(new CmsPageInfo(page));
			}
			return pageList;
		}
		/// <summary>
		/// Sorts and returns the row from a specified row position by a defined number of rows in the range from a specified row position.
		/// </summary>
		/// <param name="list">The cached datasource.</param>
		/// <param name="from">The specified row position.</param>
		/// <param name="maxRows">Specifies how many rows to return.</param>
		/// <param name="sortExpr">The resulting list of rows in the list according to this field.</param>
		/// <param name="sortDirection">The resulting list of rows in the list according to this direction.</param>
		/// <returns>The returned list of rows in the list, sorted according to the user settings.</returns>
		private IList GetSortedRangedItems(ArrayList list, int from, int maxRows, string sortExpr, ListSortDirection sortDirection)
		{
			// Returns early because the item type is taken from the first element below.
			if (list.Count == 0)
			{
				return list;
			}

			if (!string.IsNullOrEmpty(sortExpr))
			{
				IComparer comparer = null;
				// All items are assumed to share the type of the first one.
				Type itemType = list[0].GetType();

				// With full reflection permission any public property named by sortExpr can be
				// used; otherwise only the fixed fields of the two comparers below are supported.
				if (System.Security.SecurityManager.IsGranted(new ReflectionPermission(System.Security.Permissions.PermissionState.Unrestricted)))
				{
					IPropertyAccessor accessor = new PropertyAccessor(itemType, sortExpr);

					comparer = new ObjectPropertyComparer(accessor, sortDirection);
				}
				else
				{
					if (itemType == typeof(CmsPageInfo))
					{
						comparer = new CmsPageComparer(sortExpr, sortDirection);
					}
					else if (itemType == typeof(CmsTemplateInfo))
					{
						comparer = new CmsTemplateComparer(sortExpr, sortDirection);
					}
				}

				// An item type with no matching comparer leaves the list in its original order.
				if (comparer != null)
				{
					list.Sort(comparer);
				}
			}

			// A negative maxRows returns the whole sorted list and ignores from.
			if (maxRows < 0)
			{
				return list;
			}

			// Takes at most maxRows items starting at from; for 25 items, from 20 and maxRows 10
			// this returns 5. A from beyond Count throws.
			return list.GetRange(from, Math.Min(list.Count - from, maxRows));
		}

		/// <summary>
		/// A specialized comparer to sort templates according to a field and a direction.
		/// </summary>
		private class CmsTemplateComparer : IComparer
		{
			private SubComparerBase subComparer;

			private ListSortDirection direction;

			/// <summary>
			/// Constructs a template comparer depending on what the sorting field and direction is.
			/// </summary>
			/// <param name="sortBy">On which field the sorting is made.</param>
			/// <param name="direction">The sorting direction.</param>
			public CmsTemplateComparer(string sortBy, ListSortDirection direction)
			{
				// An unknown field leaves subComparer null, so Compare returns 0 for every pair
				// and the order is unspecified.
				switch (sortBy)
				{
					case "Name":
						this.subComparer = new NameSubComparer();
						break;
					case "MasterPage":
						this.subComparer = new TemplateNameSubComparer();
						break;
					case "Modifier":
						this.subComparer = new ModifierSubComparer();
						break;
					case "DateModified":
						this.subComparer = new DateModifiedSubComparer();
						break;
				}
				this.direction = direction;
			}

			/// <summary>
			/// Performs the actual comparison using the specialized sub-comparer.
			/// </summary>
			/// <param name="x">The first object to comapre.</param>
			/// <param name="y">The second object to compare.</param>
			/// <returns>-1 if x &lt; y; 0 if x == y; 1 if x &gt; y.</returns>
			public int Compare(object x, object y)
			{
				if (this.subComparer == null)
				{
					return 0;
				}

				CmsTemplateInfo xpage = x as CmsTemplateInfo;
				CmsTemplateInfo ypage = y as CmsTemplateInfo;

				// Non-template items sort before template items when ascending and after them when
				// descending.
				if (this.direction == ListSortDirection.Ascending)
				{
					if (xpage != null && ypage == null)
					{
						return 1;
					}
					else
						if (xpage == null && ypage != null)
					{
						return -1;
					}

					return this.subComparer.Compare(xpage, ypage);
				}

				if (ypage != null && xpage == null)
				{
					return 1;
				}
				else if (ypage == null && xpage != null)
				{
					return -1;
				}

				// Descending order swaps the arguments instead of negating the result.
				return this.subComparer.Compare(ypage, xpage);
			}

			/// <summary>
			/// The base class of the sub-comparers, which compare templates by the value of a single property.
			/// </summary>
			private abstract class SubComparerBase
			{
				protected abstract IComparable GetProperty(CmsTemplateInfo page);

				public int Compare(CmsTemplateInfo x, CmsTemplateInfo y)
				{
					// Throws NullReferenceException if the property of x is null; a null in y is
					// handled by the value's own CompareTo.
					return this.GetProperty(x).CompareTo(this.GetProperty(y));
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare templates by name.
			/// </summary>
			private class NameSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsTemplateInfo page)
				{
					return page.Name;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare templates by master page.
			/// </summary>
			private class TemplateNameSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsTemplateInfo page)
				{
					return page.MasterPage;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare templates by modifier.
			/// </summary>
			private class ModifierSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsTemplateInfo page)
				{
					return page.Modifier;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare templates by date last modified.
			/// </summary>
			private class DateModifiedSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsTemplateInfo page)
				{
					return page.DateModified;
				}
			}
		}

		/// <summary>
		/// A specialized comparer to sort pages according to a field and a direction.
		/// </summary>
		private class CmsPageComparer : IComparer
		{

			private SubComparerBase subComparer;

			private ListSortDirection direction;
			/// <summary>
			/// Constructs a page comparer depending on what the sorting field and direction is.
			/// </summary>
			/// <param name="sortBy">On which field the sorting is made.</param>
			/// <param name="direction">The sorting direction.</param>
			public CmsPageComparer(string sortBy, ListSortDirection direction)
			{
				// Pages can also be sorted by Status, which templates cannot; template sorting
				// uses MasterPage where pages use TemplateName.
				switch (sortBy)
				{
					case "Name":
						this.subComparer = new NameSubComparer();
						break;
					case "TemplateName":
						this.subComparer = new TemplateNameSubComparer();
						break;
					case "Modifier":
						this.subComparer = new ModifierSubComparer();
						break;
					case "DateModified":
						this.subComparer = new DateModifiedSubComparer();
						break;
					case "Status":
						this.subComparer = new StatusSubComparer();
						break;
				}
				this.direction = direction;
			}

			/// <summary>
			/// Performs the actual comparison using the specialized sub-comparer.
			/// </summary>
			/// <param name="x">The first object to comapre.</param>
			/// <param name="y">The second object to compare.</param>
			/// <returns>-1 if x &lt; y; 0 if x == y; 1 if x &gt; y.</returns>
			public int Compare(object x, object y)
			{
				// An unknown sort field gives 0 for every pair, leaving the order unspecified.
				if (this.subComparer == null)
				{
					return 0;
				}

				CmsPageInfo xpage = x as CmsPageInfo;
				CmsPageInfo ypage = y as CmsPageInfo;

				if (this.direction == ListSortDirection.Ascending)
				{
					if (xpage != null && ypage == null)
					{
						return 1;
					}
					else
						if (xpage == null && ypage != null)
					{
						return -1;
					}

					return this.subComparer.Compare(xpage, ypage);
				}

				if (ypage != null && xpage == null)
				{
					return 1;
				}
				else if (ypage == null && xpage != null)
				{
					return -1;
				}

				return this.subComparer.Compare(ypage, xpage);
			}

			/// <summary>
			/// The base class of the sub-comparers, which compare pages by the value of a single property.
			/// </summary>
			private abstract class SubComparerBase
			{
				protected abstract IComparable GetProperty(CmsPageInfo page);

				public int Compare(CmsPageInfo x, CmsPageInfo y)
				{
					return this.GetProperty(x).CompareTo(this.GetProperty(y));
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare pages by name.
			/// </summary>
			private class NameSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsPageInfo page)
				{
					return page.Name;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare pages by template name.
			/// </summary>
			private class TemplateNameSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsPageInfo page)
				{
					return page.TemplateName;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare pages by modifier.
			/// </summary>
			private class ModifierSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsPageInfo page)
				{
					return page.Modifier;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare pages by date last modified.
			/// </summary>
			private class DateModifiedSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsPageInfo page)
				{
					return page.DateModified;
				}
			}

			/// <summary>
			/// This sub-comparer is used to compare pages by status.
			/// </summary>
			private class StatusSubComparer : SubComparerBase
			{
				protected override IComparable GetProperty(CmsPageInfo page)
				{
					return page.Status;
				}
			}

		} // CmsPageComparer


		/// <summary>
		/// Gets pages from a specified row position by a defined number of rows per page with a specified status 
		/// according to the specified by a defined field for sort and sort direction.
		/// The total number of return rows is also returned.
		/// </summary>
		/// <param name="status">The specified status.</param>
		/// <param name="from">The specified row position.</param>
		/// <param name="maxRows">Specifies how many rows to return.</param>
		/// <param name="sortExpr">The resulting pages according to this field setting.</param>
		/// <param name="sortDirection">The resulting pages according to this direction.</param>
		/// <param name="totalRows">Outputs the total number of rows.</param>
		/// <returns>The returned list with pages.</returns>
		internal IList GetPagesByStatus(string status, int from, int maxRows, string sortExpr, ListSortDirection sortDirection, out int totalRows)
		{
			// Parse is case sensitive and throws ArgumentException when status is not an
			// ApprovalStatus name.
			ApprovalStatus approvalStatus = (ApprovalStatus)Enum.Parse(typeof(ApprovalStatus), status);
			List<CmsQueryCondition> filter = new List<CmsQueryCondition>();
			filter.Add(new CmsQueryCondition("WorkflowStatus", Nolics.ORMapper.Base.QueryCondition.Equal, approvalStatus));
			return GetPages(from, maxRows, sortExpr, sortDirection, filter, out totalRows);
		}


        protected override void OnInitialized()
        {
            // Touching the service here registers it with the workflow runtime before any workflow
            // callback arrives.
            CmsWorkflowService.Initialize();
        }

		#endregion //Support methods

		#region Support methods and properties for verifyng licensing

		internal static int DomainCount
		{
			get
			{
				return licensedDomains.Length;
			}
		}

		internal static bool IsLicensed
		{
			get
			{
				HttpContext context = HttpContext.Current;
				
				// Local requests and hosts given as IP addresses are always treated as licensed;
				// only DNS host names are checked.
				if (context.Request.IsLocal || context.Request.Url.HostNameType != UriHostNameType.Dns)
				{
					return true;
				}

				string hostName = context.Request.Url.Host;
				foreach (string domain in licensedDomains)
				{
					if (hostName == domain || hostName.EndsWith("." + domain))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// gets the licensed domains of the application.
		/// </summary>
		/// <returns>The string collection of licensed domains.</returns>
		private static string[] GetLicensedDomains()
		{
			List<string> licensedDomainsList = new List<string>();

			string licensePath = System.Web.Hosting.HostingEnvironment.MapPath(ConfigHelper.Handler.LicenseFile);
			// With no licence file the list is empty, so only local or IP requests count as
			// licensed.
			if (licensePath != string.Empty && File.Exists(licensePath))
			{
				XmlDocument licenseDoc = new XmlDocument();
				// External resources referenced by the file are not resolved while it is loaded.
				licenseDoc.XmlResolver = null;
				try
				{
					licenseDoc.Load(licensePath);
					Assembly currentAsm = Assembly.GetExecutingAssembly();
					XmlTextReader xsdFile = new XmlTextReader(currentAsm.GetManifestResourceStream("Telerik.Cms.Resources.SchemaLicense.xsd"));

					string errors = Validation.Validate(licenseDoc, xsdFile);
					// A file failing schema validation yields no domains at all.
					if (errors == string.Empty)//the schema validation gives no errors
					{
						XmlNodeList cmsLicenses = licenseDoc.SelectNodes("//license[@control = 'cms']");
						foreach (XmlNode li in cmsLicenses)
						{
							bool isFips = false;
							if (li.Attributes["fips"] != null && li.Attributes["fips"].Value.Equals("true", StringComparison.OrdinalIgnoreCase))
							{
								isFips = true;
							}
							// Throws NullReferenceException if a cms licence lacks the company or
							// licenseKey attribute; that is not caught here.
							string licensedDomain = LicenseDecoder.GetLicenseValue(li.Attributes["company"].Value, li.Attributes["licenseKey"].Value, isFips);
							if (!string.IsNullOrEmpty(licensedDomain))
							{
								// Stored trimmed and lower-cased to match against host names.
								licensedDomainsList.Add(licensedDomain.Trim().ToLower());
							}
						}
					}
					// The reader is closed only on the success path; an XmlException skips it.
					xsdFile.Close();

				}
				catch (XmlException)
				{
				}
			}
			return licensedDomainsList.ToArray();
		} 
		#endregion

		#region Static Members
		
		/// <summary>
		/// Invokes the BeforeExecute event. Called from the providers, not releasing the old event argument mechanisms.
		/// </summary>
		/// <param name="args">A ExecutedEventArgs containing the event args.</param>
		/// <param name="sender">The provider which invokes the delegate.</param>
		public static void RaiseExecuting(CmsProvider sender, ExecutingEventArgs args)
		{
			ManagerBase<CmsProvider>.OnExecuting(sender, args);
		}

		/// <summary>
		/// Invokes the AfterExecute event. Called from the providers, not releasing the old event argument mechanisms.
		/// </summary>
		/// <param name="args">A ExecutedEventArgs containing the event args.</param>
		/// <param name="sender">The provider which invokes the delegate.</param>
		public static void RaiseExecuted(CmsProvider sender, ExecutedEventArgs args)
		{
			ManagerBase<CmsProvider>.OnExecuted(sender, args);
		}

		/// <summary>
		/// The DefaultProviderName shared property.
		/// </summary>
		public static string DefaultProviderName
		{
			get
			{
				if (ConfigHelper.Handler != null)
				{
					return (ConfigHelper.Handler.DefaultProvider);
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The providers shared property.
		/// </summary>
		public static IDictionary<string, CmsProvider> Providers
		{
			get
			{
				// Lazy and unlocked; concurrent first calls may each build the dictionary.
				if (providers == null)
				{
					providers = new CmsManager().GetProviders();
				}
				return (providers);
			}
		}

		/// <summary>
		/// Holds the providers.
		/// </summary>
		private static IDictionary<string, CmsProvider> providers;
		#endregion

		/// <summary>
		/// Holds the service roots, used for Security.
		/// </summary>
        private static Dictionary<string, ServicesPermissions> securityRoots;
	}
}
