/*
 * Search indexing client for CMS pages that returns nothing when asked and instead pushes URLs.
 * When enabled in settings, it listens for the CMS Publish command and raises Index with the URLs
 * of the published page. Initialize must run first: it reads the flags, resolves an optional
 * starting node that limits which pages are reported, and gets the language URL service. AddPage
 * and ResolveUrl decide which URLs qualify and expand each one per language version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Telerik.Cms.Caching;
using Telerik.Cms.Resources;
using Telerik.Framework.Search;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    public class PageIndexingClient : IIndexingServiceClient
    {
        public string Name
        {
            get { return "PageIndex"; }
        }

        public string Description
        {
            get { return Messages.PageIndexingClient_Descrption; }
        }

        public RetrievalMethod DataRetrievalMethod
        {
            get { return RetrievalMethod.Synchronous; }
        }

        public IIndexerInfo[] GetContentToIndex()
        {
            return new IIndexerInfo[0];
        }

        public string[] GetUrlsToIndex()
        {
            return new string[0];
        }

        /// <summary>
        /// Depth-first: each page is added before its children.
        /// </summary>
        private void GetUrlRecursive(IList pages, List<string> list)
        {
            foreach (ICmsPage pageItem in pages)
            {
                AddPage(pageItem, list);
                GetUrlRecursive(pageItem.Pages, list);
            }
        }

        private void AddPage(ICmsPage page, List<string> list)
        {
            // Pages closed to anonymous users count only when IndexNonPublicPages is set.
            // Templates, unpublished pages and pages marked DenyIndexing never count.
            if (indexNonPublicPages || !page.DenyAnonymous)
            {
                if (page.PageType != CmsPageType.Template && page.Status == PageStatus.Published && !page.DenyIndexing)
                {
                    // The default URL always comes first; the page's additional URLs follow only
                    // with IndexAdditionalUrls.
                    ResolveUrl(page.DefaultUrl.Url, page, list);
                    if (indexAdditionalUrls)
                    {
                        for (int i = 0; i < page.Urls.Count; i++)
                        {
                            ResolveUrl(((ICmsUrl)page.Urls[i]).Url, page, list);
                        }
                    }
                }
            }
        }

        private void ResolveUrl(string url, ICmsPage page, List<string> list)
        {
            // Without a language service each URL is added once as an absolute URL. With one, it
            // is added once per language version of the page, so two language versions turn one
            // URL into two entries.
            if (langSvc == null)
            {
                list.Add(UrlPath.ResolveAbsoluteUrl(url));
            }
            else
            {
                foreach (int langId in page.LanguageVersions.Keys)
                {
                    list.Add(UrlPath.ResolveAbsoluteUrl(langSvc.ResolveLanguageUrl(url, CultureInfo.GetCultureInfo(langId))));
                }
            }
        }
        private EventHandler<IndexEventArgs> index;
        public event EventHandler<IndexEventArgs> Index
        {
            // The add and remove accessors are synchronized on this instance, so concurrent
            // subscribers do not lose each other's handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                index = (EventHandler<IndexEventArgs>)Delegate.Combine(index, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                index = (EventHandler<IndexEventArgs>)Delegate.Remove(index, value);
            }
        }

        private bool indexNonPublicPages;
        private bool indexAdditionalUrls;
        private bool fireIndex;
        private Guid startingNodeId;
        private string startingNodeUrl;
        private IUrlService langSvc;

        /// <summary>
        /// IndexNonPublicPages and FireIndexEventOnPagePublished are required and read with
        /// bool.Parse, which throws on anything but true or false. IndexAdditionalUrls is optional
        /// and defaults to false.
        /// </summary>
        public void Initialize(IDictionary<string, string> settings)
        {
            if (settings.ContainsKey("IndexAdditionalUrls"))
            {
                indexAdditionalUrls = bool.Parse(settings["IndexAdditionalUrls"]);
            }

            indexNonPublicPages = bool.Parse(settings["IndexNonPublicPages"]);
            fireIndex = bool.Parse(settings["FireIndexEventOnPagePublished"]);

            startingNodeUrl = settings["StartingNodeUrl"];
            if (!string.IsNullOrEmpty(startingNodeUrl))
            {
                // A 36-character value is first tried as a hyphenated GUID. If that fails, or the
                // value has another length, it is resolved as a URL to its page ID. An unresolved
                // URL leaves the ID empty, which turns the starting-node filter off.
                if (startingNodeUrl.Length == 36)
                {
                    try
                    {
                        startingNodeId = new Guid(startingNodeUrl);
                    }
                    catch
                    {
                    }
                }

                if (startingNodeId == Guid.Empty)
                {
                    ICmsUrlContext uc = UrlHelper.GetUrl(UrlPath.ResolveUrl(startingNodeUrl), true);
                    if (uc != null)
                    {
                        startingNodeId = uc.PageID;
                    }
                }
            }

            if (fireIndex)
            {
                // Subscribes to the static CmsManager event, so every later Publish command
                // reaches this client.
                CmsManager.Executed += new EventHandler<Telerik.ExecutedEventArgs>(CmsManager_Executed);
            }

            langSvc = UrlServices.GetService("LanguageService");
        }

        private void CmsManager_Executed(object sender, Telerik.ExecutedEventArgs e)
        {
            if (e.CommandName == "Publish")
            {
                ICmsPage page = e.Data as ICmsPage;
                if (page != null)
                {
                    if (startingNodeId != Guid.Empty)
                    {
                        bool handle = false;
                        // Walks from the page up its parent chain; the page is reported only if it
                        // or one of its ancestors is the starting node.
                        for (ICmsPage root = page; root != null; root = root.Parent)
                        {
                            if (root.ID == startingNodeId)
                            {
                                handle = true;
                                break;
                            }
                        }

                        if (!handle)
                        {
                            return;
                        }
                    }

                    // The capacity covers the default URL plus the additional ones; language
                    // expansion can exceed it.
                    List<string> list = new List<string>(page.Urls.Count + 1);
                    AddPage(page, list);

                    // A page that AddPage filters out leaves the list empty, and no event is
                    // raised.
                    if (list.Count > 0)
                    {
                        OnIndex(new IndexEventArgs(list.ToArray()));
                    }
                }
            }
        }
        private void OnIndex(IndexEventArgs args)
        {
            if (index != null)
            {
                index(this, args);
            }
        }
    }
}
