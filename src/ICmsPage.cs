/*
 * Defines a CMS page: its menu name, title, description and keywords, its navigation, security,
 * SSL, indexing and caching flags, and its place in the page tree through Parent, ParentID and
 * Ordinal. A page also holds a set of URLs with a default one, a map of language versions, and
 * publishing and workflow state. It takes page content, identity, child pages and ownership from
 * the interfaces it extends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.Security.Permissions;
using Telerik.Workflow;

namespace Telerik.Cms
{
	public interface ICmsPage : IPage, IPageContent, IPageBase, IPagesContainer, IOwnership
	{
        string MenuName
        {
            get;
            set;
        }

        string Description
        {
            get;
            set;
        }

        string Title
        {
            get;
            set;
        }

        string Keywords
        {
            get;
            set;
        }

        bool Navigable
        {
            get;
            set;
        }

        string StaticUrl
        {
            get;
        }

        ICmsUrl DefaultUrl
        {
            get;
        }

        /// <summary>
        /// Stored as a short, the same type as ICmsUrl.Ordinal.
        /// </summary>
        short DefaultUrlIndex
        {
            get;
            set;
        }
        
        bool DenyAnonymous
        {
            get;
            set;
        }

        bool RequireCaching
        {
            get;
            set;
        }

        Telerik.Caching.ICacheSettings CacheSettings
        {
            get;
            set;
        }

        bool DisableViewState
        {
            get;
            set;
        }

        bool DenyIndexing
        {
            get;
            set;
        }

        ICmsPage Parent
        {
            get;
            set;
        }

        Guid ParentID
        {
            get;
            set;
        }

        int Ordinal
        {
            get;
            set;
        }

        bool RequireSSL
        {
            get;
            set;
        }

        /// <summary>
        /// A non-generic IList, unlike GetUrls, which is typed as IList&lt;ICmsUrl&gt;.
        /// </summary>
        IList Urls
        {
            get;
        }

        string ExternalUrl
        {
            get;
            set;
        }

        CmsPageType PageType
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by int, the type IPageBase.LangID uses for languages.
        /// </summary>
        IDictionary<int, IPageContent> LanguageVersions { get; }

        bool HasCurrentLanguageVersion { get; }

        void DeleteLanguageVersion(IPageContent langVersion);

		IList<ICmsUrl> GetUrls();

		/// <summary>
		/// One overload takes a query string along with the URL, the other only the URL; both
		/// return an ICmsUrl.
		/// </summary>
		ICmsUrl AddUrl(string url, string queryString);
		ICmsUrl AddUrl(string url);
		
		void DeleteUrl(ICmsUrl url);
        void DeleteAllUrls();

        void Publish();
        void Archive();

		void UpdateStatus(ApprovalStatus status);

        Guid WorkflowID { get; }

        /// <devdoc>
        /// Use this method to get the instance of the workflow on this page.
        /// </devdoc>
        /// <seealso cref="UpdateStatus" />
        WorkflowInstance GetWorkflow();
	}
}
