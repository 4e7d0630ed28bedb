/*
 * Represents one page to index and produces its content on demand. The provider creates it with a
 * URL, page ID, culture and page type. GetData then either renders an internal page in-process
 * with Server.Execute under the page's UI culture, or downloads an external URL with WebClient,
 * and returns UTF-16 bytes. An internal page whose output is ASP.NET's "Object moved" redirect
 * body is fetched again from the redirect target. ResolveIndexPath builds the key the provider
 * uses to delete a single language version.
 */
using System;
using System.Text;
using System.IO;
using Telerik.Framework.Search;
using System.Web;
using System.Net;
using System.Globalization;
using System.Threading;
using Telerik.Utilities;
using Telerik.Security;
using Telerik.Web;
using System.Text.RegularExpressions;
using Telerik.Cms.Web;
using Telerik.Localization.Configuration;
using log = Telerik.Utilities.Log;
using Telerik.Framework.Utilities;

namespace Telerik.Cms.Search
{
    public class PageIndexerInfo : IIndexerInfo
    {
        /// <summary>
        /// Sent as the User-Agent header; it includes the assembly version.
        /// </summary>
        private static string userAgent = "Sitefinity Crawler " + typeof(PageIndexerInfo).Assembly.GetName().Version;
        /// <summary>
        /// Static, so it is shared by all instances, and external downloads run one at a time
        /// across the application domain.
        /// </summary>
        private readonly static object syncObject = new object();

        private string url;
        private Guid pageId;
        private string culture;
        private CmsPageType pageType;

        public PageIndexerInfo(string url, Guid pageId, CultureInfo culture, CmsPageType pageType)
        {
            // A null or empty URL is rejected here, so Path is never empty.
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            this.url = url;
            this.pageId = pageId;
            // Stored as the culture name, or as an empty string when none is given, as for
            // external URLs.
            this.culture = culture != null ? culture.Name : string.Empty;
            this.pageType = pageType;
        }

        public PageIndexerInfo(string url, Guid pageId, CultureInfo culture)
            : this(url, pageId, culture, CmsPageType.ContentPage)
        {
        }



        #region IIndexerInfo Members

        public string Path
        {
            get { return url; }
        }

        public string MimeType
        {
            get { return "text/html"; }
        }

        public string Culture
        {
            get { return culture; }
        }

        /// <summary>
        /// Group 1 captures the href in the body that ASP.NET writes for a redirect; matching
        /// ignores case.
        /// </summary>
        protected static Regex redirectRegex = new Regex(@"<h2>Object moved to <a href=""([^""]+)"">here</a>", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns the destination url for the "object moved" message
        /// that ASP.NET generates for redirect requests
        /// </summary>
        /// <param name="htmlContent"></param>
        /// <param name="redirectUrl"></param>
        /// <returns></returns>
        protected virtual bool IsRedirected(string htmlContent, out string redirectUrl)
        {
            redirectUrl = null;

            Match match = redirectRegex.Match(htmlContent);
            if (match.Success)
            {
                redirectUrl = match.Groups[1].Value;
                return true;
            }

            return false;
        }

        public Guid ItemID
        {
            get { return pageId; }
        }

        /// <summary>
        /// Needs a current HTTP request, because both paths read HttpContext.Current; without one,
        /// it throws InvalidOperationException.
        /// </summary>
        public byte[] GetData()
        {
            if (HttpContext.Current == null)
                throw new InvalidOperationException();

            if (this.pageType == CmsPageType.ExternalUrl)
                return this.GetExternalPageData();

            return this.GetInternalPageData();
        }

        protected virtual byte[] RequestExternalData(WebClient client, string url)
        {
            HttpCookie authCookie = null;
            string crawlerUserName = string.Empty;
            string crawlerPassword = string.Empty;
            string method = string.Empty;

            if (method.Equals("Forms", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(crawlerUserName))
                {
                    if (HttpContext.Current != null)
                    {
                        HttpRequest req = HttpContext.Current.Request;
                        if (req != null && req.IsAuthenticated)
                            // copy auth coookie from this context
                            authCookie = HttpContext.Current.Request.Cookies[System.Web.Security.FormsAuthentication.FormsCookieName];
                    }
                }
                else if (UserManager.Default.ValidateUser(crawlerUserName, crawlerPassword))
                    authCookie = System.Web.Security.FormsAuthentication.GetAuthCookie(crawlerUserName, false, System.Web.Security.FormsAuthentication.FormsCookiePath);
            }

            client.Encoding = HttpContext.Current.Request.ContentEncoding;

            if (method.Equals("forms", StringComparison.OrdinalIgnoreCase))
            {
                // Applying Forms auth cookie
                if (authCookie != null)
                    client.Headers.Set("Cookie", authCookie.Name + "=" + authCookie.Value);
            }
            else
            {
                client.Credentials = new NetworkCredential(crawlerUserName, crawlerPassword);
            }

            client.Headers.Set("User-Agent", userAgent);

            // request crawler page with WebClient and extract HTML
            try
            {
                // A failed download is logged when logging is permitted and yields an empty array
                // instead of an exception.
                return client.DownloadData(url);
            }
            catch (Exception ex)
            {
                if (log.CheckSecurityPermission())
                {
                    log.Exception(new IndexExcepton(string.Format("Error indexing external page {0}", this.url), ex));
                }

                return new byte[] { };
            }
        }
        protected virtual byte [] GetExternalPageData(string resolvedUrl)
        {
            //because of the use of HttpContext.Current in the underlapping method we need the following locking
            lock (syncObject)
            {
                WebClient client = new WebClient();
                byte[] data = null;

                data = RequestExternalData(client, resolvedUrl);

                // The downloaded bytes are handed, together with the target Encoding, to
                // HtmlPageEncodingHelper, and its result is what GetData returns.
                data = HtmlPageEncodingHelper.GetEncodedDataForHtmlPage(client, data, this.Encoding, resolvedUrl);

                return data;
            }
        }

        protected virtual byte[] GetExternalPageData()
        {
            // A relative path is made absolute against the site before the download.
            return this.GetExternalPageData(UrlPath.ResolveAbsoluteUrl(this.Path));
        }

        protected virtual byte[] GetInternalPageData()
        {            
            HttpContext context = HttpContext.Current;
            CultureInfo defaultCulture = null;
            // The SF_Crawler item marks this request as a crawl while the page renders; the
            // finally block sets it back to false.
            context.Items["SF_Crawler"] = true;

            HttpServerUtility server = context.Server;

            // The page culture replaces the thread's UI culture during rendering and is restored
            // in finally, even on failure; with no culture, the thread's own culture is used.
            if (!string.IsNullOrEmpty(this.culture))
            {
                defaultCulture = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(this.culture);
            }

            using (StringWriter writer = new StringWriter())
            {
                try
                {
                    IndexInternalPageHandler pageHandler = new IndexInternalPageHandler(writer, this.url, this.pageId, this.culture);
                    pageHandler.AppRelativeVirtualPath = context.Request.AppRelativeCurrentExecutionFilePath;
                    // Renders the page through IndexInternalPageHandler into the writer, inside
                    // the current request; false means the current form and query string
                    // collections are not passed on.
                    server.Execute(pageHandler, writer, false);
                }
                catch (Exception ex)
                {
                    if (log.CheckSecurityPermission())
                    {
                        log.Exception(new IndexExcepton(string.Format(Resources.Messages.IndexingError, this.url), ex));
                    }

                    // Any rendering error is logged when permitted and gives an empty array.
                    return new byte[] { };
                }
                finally
                {
                    if (defaultCulture != null)
                        Thread.CurrentThread.CurrentUICulture = defaultCulture;

                    context.Items["SF_Crawler"] = false;
                }
                string html = writer.ToString();

                string redirectUrl;
                // The redirect href is HTML-decoded (for example "&amp;" becomes "&"), made
                // absolute against the current request URL and downloaded as an external page.
                if(this.IsRedirected(html, out redirectUrl))
                    return this.GetExternalPageData(new Uri(context.Request.Url, HttpUtility.HtmlDecode(redirectUrl)).AbsoluteUri);

                return Encoding.GetBytes(html);
            }
        }

        public Encoding Encoding
        {
            get
            {
                // UTF-16 little-endian; GetInternalPageData also uses it to encode the rendered
                // HTML.
                return System.Text.Encoding.Unicode;
            }
        }

        #endregion

        /// <summary>
        /// External pages use their URL alone. Other pages with a culture get it in braces in
        /// front, for example "{en-US}~/home.aspx"; without a culture, the plain path is used.
        /// </summary>
        public string ResolveIndexPath()
        {
            if (this.pageType == CmsPageType.ExternalUrl)
                return this.Path;

            if (!string.IsNullOrEmpty(this.culture))
                return "{" + this.Culture + "}" + this.Path;

            return this.Path;
        }
    }
}
