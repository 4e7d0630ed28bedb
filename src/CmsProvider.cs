using System;
using System.Configuration.Provider;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Telerik.Security;

namespace Telerik.Cms
{
    using Telerik.Caching;

	/// <summary>
	/// Base provider class
	/// </summary>
	public abstract class CmsProvider : ProviderBase
	{
		public abstract string Application { get; }

		public abstract SecurityManager SecurityManager { get; }

		public abstract bool AllowPageHistory { get; }

		public abstract bool AllowPageWorkflow { get; }

		public abstract string SecurityProviderName { get; }

		public abstract OutputCachingMode CachingMode { get; }

		/// <summary>
		/// Gets the cache manager.
		/// </summary>
		/// <value>The cache.</value>
		public abstract CachingManager Cache { get; }

		/// <summary>
		/// Gets the page with the specified id.
		/// </summary>
        /// <param name="id">The id.</param>
		public abstract IPage GetPage(Guid id, bool forEdit);
		/// <summary>
		/// Gets the child page by given name.
		/// </summary>
        /// <param name="parentId">The parent id.</param>
		/// <param name="pageName">Name of the page.</param>
        public abstract IPage GetChildPageByName(Guid parentId, string pageName);

		public abstract IPage GetPageByAdditionalUrl(string url);

		public abstract ICmsPage GetCmsPage(Guid id);

		/// <summary>
		/// Returns every page; compare GetAllPages for paging, sorting and filtering.
		/// </summary>
		public abstract IList GetPages();

		/// <summary>
		/// Returns at most maxRows items starting at from, and puts the total number of matches in
		/// totalRows.
		/// </summary>
		public abstract IList GetAllPages(int from, int maxRows, string sortExpr, IList<CmsQueryCondition> filter, out int totalRows);

		public abstract IList GetPages(Guid parentId);

		public abstract void SavePage(IPage page);
        /// <summary>
        /// Sets the page ordinal.
        /// </summary>
        /// <param name="pageId">The page id.</param>
        /// <param name="ordinal">The new ordinal value.</param>
        public abstract void SetPageOrdinal(Guid pageId, int ordinal);
        /// <summary>
        /// Sets the page ordinal.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="ordinal">The ordinal.</param>
        public abstract void SetPageOrdinal(ICmsPage page, int ordinal);

		public abstract IRootPage GetRootPage();

		public abstract IRootPage CreateRootPage();

		public abstract ICmsPage CreatePage(string name, Guid parentId);

		public abstract void DeletePage(Guid id);

		public abstract void DeletePage(IPage page);

		public abstract void SetParent(Guid sourceId, Guid targetId, int ordinal);

		public abstract void SetParent(ICmsPage source, ICmsPage target, int ordinal);

		/// <summary>
		/// Duplicates the page.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="pageName">Name of the page.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <param name="parentId">The parent id.</param>
		public abstract ICmsPage DuplicatePage(ICmsPage page, string pageName, bool recursive, Guid parentId);

		public abstract IPageTemplate CreateTemplate(string name);

		public abstract IPageTemplate DuplicateTemplate(IPageTemplate template);

		public abstract IPageTemplate GetTemplate(string name);

		public abstract IList GetTemplates();

		public abstract ICmsWebControl GetControl(Guid id, bool forEdit);

		public abstract void SaveControl(ICmsWebControl control);

		public abstract IList GetControls(string typeName, bool isAscx);

		public abstract IList GetPagesForControl(Type type);

		/// <summary>
		/// Variables are name/value strings; ServicesPermissions uses them to keep stable GUIDs for
		/// each service type.
		/// </summary>
		public abstract string GetVariable(string name);

		public abstract void SetVariable(string name, string value);
		/// <summary>
		/// Gets the list of urls that do not have value for cms status 
		/// </summary>
		public abstract IList GetUrls();

		public abstract void SetHomePage(ICmsPage page);

        public abstract string GetPageFromCache(string url);

        public abstract void AddPageToCache(string url, string response);
		/// <summary>
		/// Clears the page cache.
		/// </summary>
		public abstract void ClearPageCache();

		/// <summary>
		/// The returned DataSet is written out with its schema, and Import gets the same shape back
		/// when reading.
		/// </summary>
		public abstract DataSet Export();

		public abstract void Import(DataSet source);

        /// <summary>
        /// Gets the CMS page using it's workflow id.
        /// </summary>
        /// <param name="workflowID">Workflow ID</param>
        /// <returns>CMS page that uses the given workflow id.</returns>
        public abstract ICmsPage GetPageByWorkflow(Guid workflowID);

        /// <summary>
        /// Returns the version of the given page in the given language.
        /// </summary>
        public abstract ICmsPage GetPageLanguageVersion(Guid pageID, int langID);
	}
}
