/*
 * Supplies CMS pages to the search indexing service, either in bulk or as events when pages
 * change. Initialize reads the settings, works out the starting page and attaches to or detaches
 * from the static CmsManager.Executed event. GetContentToIndex walks the page tree from that page
 * or from the site root and turns each page that passes the filters into PageIndexerInfo entries,
 * one per language version when localization persistence is on. CmsManager_Executed reacts to page
 * updates, publishing, deletion and language-version deletion by raising Index with delete or add
 * requests, and DisposeResources detaches from the event.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Telerik.Framework.Search;
using System.Web;
using System.Globalization;
using Telerik.Utilities;
using Telerik.Security;
using Telerik.Web;
using System.Text.RegularExpressions;
using Telerik.Cms.Web;
using Telerik.Web.UI;
using Telerik.Localization;
using Telerik.Localization.Configuration;
using log = Telerik.Utilities.Log;

namespace Telerik.Cms.Search
{
    public class PageIndexProvider : IIndexingServiceClientExtended
    {
        #region Private fields

        private RetrievalMethod retrievalMethod;
        private bool indexNonPublicPages;
        private bool indexAdditionalUrls;
        /// <summary>
        /// When true, Initialize subscribes to CmsManager.Executed so that page changes are pushed
        /// as Index events.
        /// </summary>
        private bool fireIndex;
        /// <summary>
        /// Guid.Empty means the whole site; otherwise both bulk indexing and change events are
        /// limited to this page and its descendants.
        /// </summary>
        private Guid startingNodeId;
        private string startingNodeUrl;
        IUrlService langSvc;

        #endregion

        #region IIndexingServiceClient Members

        public string Name
        {
            get { return "PageIndex"; }
        }

        public string Description
        {
            get { return Resources.Messages.PageIndexingClient_Descrption; }
        }

        public string[] GetUrlsToIndex()
        {
            // No URL list is offered; all content comes from GetContentToIndex.
            return new string[0];
        }

        public IIndexerInfo[] GetContentToIndex()
        {
            var manager = new CmsManager();
            var result = new List<IIndexerInfo>();
            IPagesContainer root;

            if (this.startingNodeId != Guid.Empty)
            {
                // If GetPage returns null, the cast keeps null and the check below throws.
                root = (IPagesContainer)manager.GetPage(this.startingNodeId, false);
            }
            else
            {
                root = manager.GetRootPage();
            }

            if (root == null)
                throw new ArgumentException("InvalidRootNode");

            // A chosen starting page is indexed itself; the site root is not, only its
            // descendants.
            if (this.startingNodeId != Guid.Empty)
            {
                this.AddPage((ICmsPage)root, result);
            }

            this.AddPagesRecursive(root.Pages, result);
            return result.ToArray();
        }

        /// <summary>
        /// Recurses depth-first and adds children before their parent, so descendants come first in
        /// the list. A page that fails the public check is skipped together with its whole subtree,
        /// because the recursion sits inside the same if.
        /// </summary>
        private void AddPagesRecursive(IList pages, List<IIndexerInfo> list)
        {
            foreach (ICmsPage page in pages)
            {
                // When non-public pages are excluded, a page is entered only if neither it nor its
                // direct parent denies anonymous access.
                if (this.indexNonPublicPages || !page.DenyAnonymous && (page.Parent == null || !page.Parent.DenyAnonymous))
                {
                    this.AddPagesRecursive(page.Pages, list);

                    this.AddPage(page, list);
                }
            }
        }

        private void AddPage(ICmsPage page, List<IIndexerInfo> list)
        {
            // Skips templates, unpublished pages and pages marked DenyIndexing, and also
            // non-public pages unless indexNonPublicPages is set; the event handler uses this same
            // filter.
            if (this.indexNonPublicPages || !page.DenyAnonymous)
            {
                if (page.PageType != CmsPageType.Template && page.Status == PageStatus.Published && !page.DenyIndexing)
                {
                    AddPageWithoutValidation(page, list);
                }
            }
        }

        /// <summary>
        /// Builds entries with no status or access filter; the language-version delete path uses
        /// this to recompute the index path of any version.
        /// </summary>
        private void AddPageWithoutValidation(ICmsPage page, List<IIndexerInfo> list)
        {
            Guid id = page.ID;
            string url;

            CultureInfo culture = null;
            if (page.PageType == CmsPageType.ExternalUrl)
            {
                url = page.ExternalUrl;
                // A URL containing a scheme-like token such as "http:" is kept as it is; others
                // such as "~/about" go through ResolveUrl, and if that throws, the page is left
                // out.
                if (!Regex.IsMatch(url, @"([a-zA-Z][0-9a-zA-Z+\-\.]*:)", RegexOptions.Compiled))
                {
                    try
                    {
                        url = UrlPath.ResolveUrl(url);
                    }
                    catch
                    {
                        return;  // invalid url
                    }
                }
                list.Add(GetPageIndexerInfo(url, id, culture, CmsPageType.ExternalUrl));
            }
            else if (ConfigHelper.Handler.PersistenceMode != PersistenceMode.None)
            {
                // Adds one entry per language version; all share the page's default URL and differ
                // only in culture, which ResolveIndexPath later puts in front of the path.
                foreach (IPageContent pageContent in page.LanguageVersions.Values)
                {
                    culture = CultureInfo.GetCultureInfo(pageContent.LangID);

                    url = page.DefaultUrl.Url;
                    culture = LocalizationHelper.GetPageCulture(pageContent);

                    list.Add(GetPageIndexerInfo(url, id, culture));
                }
            }
            else
            {
                // With localization off there is a single entry in the default culture.
                list.Add(GetPageIndexerInfo(page.DefaultUrl.Url, id, LocalizationManager.DefaultCulture));                
            }
        }

        protected PageIndexerInfo GetPageIndexerInfo(string url, Guid pageId, CultureInfo culture)
        {
            return this.GetPageIndexerInfo(url, pageId, culture, CmsPageType.ContentPage);
        }

        protected virtual PageIndexerInfo GetPageIndexerInfo(string url, Guid pageId, CultureInfo culture, CmsPageType pageType)
        {
            return new PageIndexerInfo(url, pageId, culture, pageType);
        }
        #endregion

        /// <summary>
        /// The keys IndexNonPublicPages, FireIndexEventOnPagePublished and, when no usable
        /// StartingNodeId is given, StartingNodeUrl are read with no presence check, and Enum.Parse
        /// and bool.Parse throw on text they cannot parse.
        /// </summary>
        public void Initialize(IDictionary<string, string> settings)
        {
            string retrievalMethodString;
            // RetrievalMethod defaults to Crawl when the key is absent; when present, its text
            // must name an enum member.
            if (settings.TryGetValue("RetrievalMethod", out retrievalMethodString))
                this.retrievalMethod = (RetrievalMethod)Enum.Parse(typeof(RetrievalMethod), retrievalMethodString);
            else
                this.retrievalMethod = RetrievalMethod.Crawl;

            if (settings.ContainsKey("IndexAdditionalUrls"))
                this.indexAdditionalUrls = bool.Parse(settings["IndexAdditionalUrls"]);

            this.indexNonPublicPages = bool.Parse(settings["IndexNonPublicPages"]);
            this.fireIndex = bool.Parse(settings["FireIndexEventOnPagePublished"]);

            // A StartingNodeId from the admin UI takes precedence over StartingNodeUrl, unless it is
            // empty or the empty Guid that the editor gives for the tree's root (the whole site).
            if (settings.ContainsKey("StartingNodeId") && !string.IsNullOrEmpty(settings["StartingNodeId"]) && settings["StartingNodeId"] != Guid.Empty.ToString()) //Getting value from Admin UI settings 
                this.startingNodeUrl = settings["StartingNodeId"];
            else
                this.startingNodeUrl = settings["StartingNodeUrl"];

            if (!string.IsNullOrEmpty(this.startingNodeUrl)) //When traversing the site config settings, the variable is filled from the starting nodes URL
            {
                // 36 characters is the length of a hyphenated Guid string; if the value does not
                // parse as one, it is treated as a URL below.
                if (this.startingNodeUrl.Length == 36)
                {
                    try
                    {
                        this.startingNodeId = new Guid(this.startingNodeUrl);
                    }
                    catch
                    { }
                }

                if (this.startingNodeId == Guid.Empty)
                {
                    // Otherwise the value is resolved as a site URL and looked up; an unknown URL
                    // leaves the starting node empty, so the whole site is indexed.
                    ICmsUrlContext page = UrlHelper.GetUrl(UrlPath.ResolveUrl(this.startingNodeUrl), true);
                    if(page != null)
                        this.startingNodeId = page.PageID;
                }
            }
            

            if (this.fireIndex)
            {
                // The flag stops a second Initialize from attaching the handler twice to the
                // static event, which would raise each Index request twice.
                if (!this.isAlreadySubscribedForChangeEvent)
                {
                    CmsManager.Executed += new EventHandler<ExecutedEventArgs>(CmsManager_Executed);
                    this.isAlreadySubscribedForChangeEvent = true;
                }
            }
            else
            {
                if (this.isAlreadySubscribedForChangeEvent)
                {
                    CmsManager.Executed -= new EventHandler<ExecutedEventArgs>(CmsManager_Executed);
                    this.isAlreadySubscribedForChangeEvent = false;
                }
            }

            langSvc = UrlServices.GetService("LanguageService");
        }

        /// <summary>
        /// True while CmsManager_Executed is attached; Initialize and DisposeResources read it so
        /// the handler is attached or detached only once.
        /// </summary>
        protected bool isAlreadySubscribedForChangeEvent;

        /// <summary>
        /// Handles CmsManager commands by name; any other command name is ignored.
        /// </summary>
        protected void CmsManager_Executed(object sender, ExecutedEventArgs e)
        {
            Guid id = Guid.Empty;
            ICmsPage page = null;
            bool isPageUpdate = e.CommandName == "UpdatePage";

            switch (e.CommandName)
            {
                case "UpdatePage":
                case "Publish":
                case "PublishNew":
                    page = e.Data as ICmsPage;
                    if (page != null)
                    {
                        if (this.startingNodeId != Guid.Empty)
                        {
                            bool isFromStartingNode = false;
                            // Walks from the page itself up through its parents; a page outside
                            // the starting node's subtree raises nothing.
                            for (ICmsPage p = page; p != null; p = p.Parent)
                            {
                                if (p.ID == this.startingNodeId)
                                {
                                    isFromStartingNode = true;
                                    break;
                                }
                            }

                            if (!isFromStartingNode)
                                return;
                        }


                        if (isPageUpdate && page.Status == PageStatus.Published && page.PageType != CmsPageType.Template)
                        {
                            // A published page that is updated to deny indexing, or to deny
                            // anonymous access when non-public pages are excluded, has its entries
                            // deleted and nothing is added.
                            if (page.DenyIndexing || !this.indexNonPublicPages && page.DenyAnonymous)
                            {
                                this.OnIndex(new IndexEventArgs("DeleteIndex", page.ID));
                                return;
                            }
                        }

                        var result = new List<IIndexerInfo>(1);
                        this.AddPage(page, result);
                        // DeleteIndex is raised first and the fresh entries second, so a
                        // republished page replaces its old entries instead of being added beside
                        // them; a page that AddPage rejects raises nothing.
                        if (result.Count > 0)
                        {
                            this.OnIndex(new IndexEventArgs("DeleteIndex", page.ID));
                            this.OnIndex(new IndexEventArgs(result.ToArray()));
                        }
                    }
                    break;
                case "DeletePage":

                    id = e.ItemID;
                    if (id != Guid.Empty)
                    {
                        this.OnIndex(new IndexEventArgs("DeleteIndex", id));
                    }
                    break;
                case "DeleteLanguageVersion":

                    id = e.ItemID;
                    // Data is a Pair of the culture name and the page; the matching entry's index
                    // path, for example "{de-DE}" followed by the URL, is sent as
                    // DeleteIndexByUrls.
                    System.Web.UI.Pair data = (System.Web.UI.Pair)e.Data;
                    page = (ICmsPage)data.Second;
                    string culture = (string)data.First;

                    var indexResult = new List<IIndexerInfo>(1);
                    this.AddPageWithoutValidation(page, indexResult);
                    PageIndexerInfo currentLanguageVersion = null;
                    if (culture != null)
                    {
                        foreach (PageIndexerInfo item in indexResult)
                        {
                            // Matches case-insensitively against the culture name stored in each
                            // entry; a null culture or no match removes nothing.
                            if (item.Culture != null && culture.Equals(item.Culture, StringComparison.OrdinalIgnoreCase))
                            {
                                currentLanguageVersion = item;
                                break;
                            }
                        }
                    }

                    if (currentLanguageVersion != null)
                        this.OnIndex(new IndexEventArgs("DeleteIndexByUrls", new string[] { currentLanguageVersion.ResolveIndexPath() }));
                    
                    break;
            }
        }

        #region IIndexingServiceClient Members

        private event EventHandler<IndexEventArgs> index;
        public event EventHandler<IndexEventArgs> Index
        {
            // The synchronized accessors lock the instance while handlers are added or removed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.index += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.index -= value; }
        }

        /// <summary>
        /// Raises Index with this provider as the sender; with no handlers, the request is dropped.
        /// </summary>
        private void OnIndex(IndexEventArgs args)
        {
            if (this.index != null)
            {
                this.index(this, args);
            }
        }

        #endregion

        #region IIndexingServiceClientExtended Members

        /// <summary>
        /// Detaches from the static event so that CmsManager no longer calls this provider; once
        /// the flag is false, calling it again does nothing.
        /// </summary>
        void IIndexingServiceClientExtended.DisposeResources()
        {
            if (this.isAlreadySubscribedForChangeEvent)
            {
                CmsManager.Executed -= new EventHandler<ExecutedEventArgs>(CmsManager_Executed);
                this.isAlreadySubscribedForChangeEvent = false;
            }
        }

        #endregion
    }
}
