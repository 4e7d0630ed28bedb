/*
 * RSS provider that turns the stored history of CMS pages into feed items. Initialize reads the
 * item count, syndication type, summary length and selected page IDs from settings. GetRssItems
 * walks all pages, or only the selected ones, and emits one item per history version. Each item
 * gets a title, an absolute link and a description chosen by the syndication type. When nothing is
 * collected, a single placeholder item is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Caching;
using Telerik.Cms.Caching;
using Telerik.Cms.Resources;
using Telerik.Rss;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    public class RssChannelProvider : IRssProvider, Telerik.Caching.ICacheableObject
    {
        #region Constants and members
        /// <summary>
        /// Setting keys read by Initialize.
        /// </summary>
        public const string KeyItemCount = "ItemCount";
        public const string KeySelectedPages = "SelectedPages";
        public const string KeySyndicationType = "SyndicationType";
        public const string KeySummaryLength = "SummaryLength";

        public const int DEFAULT_ITEM_COUNT = 15;
        public const int DEFAULT_SUMMARY_LENGTH = 250;

        private int itemCount;
        private PageSyndicationType syndicationType;
        private int summaryLength;
        private Guid[] selectedPages;
        private string uriBase;
        #endregion

        #region Properties
        public string Name
        {
            get { return Messages.RssProviderName; }
        }

        public string Description
        {
            get { return Messages.RssProviderDescription; }
        }

        /// <summary>
        /// Everything in the current request's absolute URI before the first occurrence of its
        /// path, with a trailing slash removed. It is computed on the first request that needs it
        /// and then kept for the instance's lifetime.
        /// </summary>
        private string UriBase
        {
            get
            {
                if (String.IsNullOrEmpty(uriBase))
                {
                    string relUrl = HttpContext.Current.Request.Url.AbsolutePath;
                    string absUrl = HttpContext.Current.Request.Url.AbsoluteUri;

                    uriBase = absUrl.Substring(0, absUrl.IndexOf(relUrl));
                    if (uriBase.EndsWith("/"))
                    {
                        uriBase = uriBase.Remove(uriBase.Length - 1, 1);
                    }
                }

                return uriBase;
            }
        }
        #endregion

        #region IRssProvider Members

        public IList<RssItem> GetRssItems(NameValueCollection query)
        {
            IList pages;
            CmsManager cm = new CmsManager();
            // With no selected pages every page is fed. Otherwise each ID is looked up in order,
            // and IDs that yield null are skipped below.
            if (selectedPages == null || selectedPages.Length == 0)
            {
                pages = cm.GetPages();
            }
            else
            {
                pages = new List<IPage>(selectedPages.Length);
                foreach (Guid id in selectedPages)
                {
                    pages.Add(cm.GetPage(id));
                }
            }

            RssItem item;
            StringBuilder sbTitle;
            List<RssItem> list = new List<RssItem>();
            ICmsPage page;
            foreach (ICmsPage pageItem in pages)
            {
                if (pageItem == null)
                {
                    continue;
                }
                // Each history version becomes its own item, so a page edited several times gives
                // several entries.
                foreach (IStagedPage p in ((IPage)pageItem).GetAllHistory())
                {
                    item = new RssItem();
                    item.PubDate = p.DateModified;

                    sbTitle = new StringBuilder();
                    // Versions after the first are titled as updates, e.g. "UPDATE: Home, by
                    // <modifier> @ <date>".
                    if (p.Version > 1)
                    {
                        sbTitle.Append("UPDATE: ");
                    }
                    sbTitle.Append(p.Parent.Name);
                    sbTitle.Append(", by ");
                    sbTitle.Append(p.Modifier);
                    sbTitle.Append(" @ ");
                    sbTitle.Append(p.DateModified);
                    item.Title = sbTitle.ToString();
                    // The version ID is the item GUID and is marked as not a permalink.
                    item.Guid = new RssGuid(p.ID.ToString(), DBBool.False);

                    page = (ICmsPage)p.Parent;
                    // The page's default URL gets the response's app path modifier and is resolved
                    // to an app-rooted path. Prefixing it with UriBase gives an absolute link.
                    string relBaseUri = HttpContext.Current.Response.ApplyAppPathModifier(page.DefaultUrl.Url);
                    string url = UriBase + UrlPath.ResolveUrl(relBaseUri);
                    item.Link = new Uri(url, UriKind.Absolute);

                    switch (syndicationType)
                    {
                        case PageSyndicationType.Content:

                            // Content mode downloads each linked page with the process's default
                            // credentials and uses the whole response body as the description. One
                            // request is made per history version, and a failing request throws
                            // out of GetRssItems.
                            WebRequest wReq = WebRequest.Create(item.Link); // use item.Link as the client may request other protocols such as https.
                            wReq.Credentials = CredentialCache.DefaultCredentials;

                            if (wReq is HttpWebRequest)
                            {
                                ((HttpWebRequest)wReq).UserAgent = "Sitefinity Crawler " + typeof(RssChannelProvider).Assembly.GetName().Version;
                            }

                            HttpWebResponse wResp = (HttpWebResponse)wReq.GetResponse();
                            System.IO.Stream receiveStream = wResp.GetResponseStream();
                            System.IO.StreamReader reader = new System.IO.StreamReader(receiveStream);

                            string htmlContent = reader.ReadToEnd();

                            reader.Close();
                            receiveStream.Close();
                            wResp.Close();

                            item.Description = htmlContent;
                            break;

                        case PageSyndicationType.PageDescription:
                            item.Description = page.Description;
                            break;

                        // LinkOnly wraps the link in a minimal HTML page, while PageOnly below
                        // uses just the page name.
                        case PageSyndicationType.LinkOnly:
                            StringBuilder sbContent = new StringBuilder();
                            sbContent.Append("<html><body><a href='");
                            sbContent.Append(item.Link.ToString());
                            sbContent.Append("' target='_blank'>");
                            sbContent.Append(item.Link.ToString());
                            sbContent.Append("</a></body></html>");
                            item.Description = sbContent.ToString();
                            break;

                        case PageSyndicationType.PageOnly:
                            item.Description = p.Parent.Name;
                            break;
                    }

                    // The count is checked before adding, so at most itemCount items are kept;
                    // once the list is full, each later history loop stops at its first version. A
                    // count of zero or less keeps nothing, which leads to the placeholder.
                    if (list.Count >= itemCount)
                    {
                        break;
                    }

                    list.Add(item);
                }
            }

            // An empty feed still returns one item, titled with the no-pages message.
            if (list.Count == 0)
            {
                RssItem noPages = new RssItem();
                noPages.Title = Messages.NoPagesSoFar;
                list.Add(noPages);
            }

            return list;
        }

        public void Initialize(IDictionary<string, string> settings)
        {
            string itemCountStr;
            // A missing, empty or non-numeric ItemCount falls back to 15.
            if (settings.TryGetValue(KeyItemCount, out itemCountStr) && !String.IsNullOrEmpty(itemCountStr))
            {
                if (!int.TryParse(itemCountStr, out itemCount))
                {
                    itemCount = DEFAULT_ITEM_COUNT;
                }
            }
            else
            {
                itemCount = DEFAULT_ITEM_COUNT;
            }

            string syndicationTypeStr;
            // Enum.Parse matches names case-sensitively. An unknown name falls back to Content, as
            // does a missing key.
            if (settings.TryGetValue(KeySyndicationType, out syndicationTypeStr))
            {
                try
                {
                    syndicationType = (PageSyndicationType)Enum.Parse(typeof(PageSyndicationType), syndicationTypeStr);
                }
                catch (ArgumentException)
                {
                    syndicationType = PageSyndicationType.Content;
                }
            }
            else
            {
                syndicationType = PageSyndicationType.Content;
            }

            string summaryLengthStr;
            // A non-numeric SummaryLength falls back to 250.
            if (settings.TryGetValue(KeySummaryLength, out summaryLengthStr))
            {
                if (!int.TryParse(summaryLengthStr, out summaryLength))
                {
                    summaryLength = DEFAULT_SUMMARY_LENGTH;
                }
            }
            else
            {
                summaryLength = DEFAULT_SUMMARY_LENGTH;
            }

            string selectedPagesStr;
            // Semicolon-separated GUIDs. Blank parts are skipped and parts that are not GUIDs are
            // kept as Guid.Empty, e.g. "id1; ;bad" gives two entries, the second empty.
            if (settings.TryGetValue(KeySelectedPages, out selectedPagesStr) && !String.IsNullOrEmpty(selectedPagesStr))
            {
                List<Guid> ids = new List<Guid>();
                string[] parts = selectedPagesStr.Split(";".ToCharArray());
                Guid id;
                foreach (string str in parts)
                {
                    string trimmed = str.Trim();
                    if (trimmed.Length > 0)
                    {
                        id = Guid.Empty;

                        try
                        {
                            id = new Guid(trimmed);
                        }
                        catch
                        {
                        }

                        ids.Add(id);
                    }
                }

                selectedPages = ids.ToArray();
            }
            else
            {
                selectedPages = new Guid[0];
            }
        }

        /// <summary>
        /// Any site-map change, and any publication of a page, invalidates the cached feed.
        /// </summary>
        public CacheDependency[] GetDependencies()
        {
            return new CacheDependency[] { new SiteMapCacheDependency(), new CmsCommandCacheDependency("Publish") };
        }
        #endregion
    }
}
