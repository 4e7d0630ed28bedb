using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.UI;
using Telerik.Cms.Configuration;
using Telerik.Security;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// Url resolving and rewriting methods
    /// </summary>
    public class UrlHelper : IUrlService
    {
        #region Constants

        /// <summary>
        /// Request url key, stored in Context.Items.
        /// </summary>
        /// <remarks>
        /// It holds an object of type <see cref="Telerik.Cms.Web.ICmsUrlContext"/>.
        /// </remarks>
        public const string CmsPageKey = "cmsurlcontext";

        /// <summary>
        /// Request page ID keyname, stored in Context.Items.
        /// </summary>
        /// <remarks>
        /// It holds an id of a CMS page of the form of System.Guid.
        /// </remarks>
        public const string PageIdKey = "cmspageid";

        /// <summary>
        /// Request edit mode keyname, stored in Context.Items.
        /// </summary>
        /// <remarks>
        /// It holds an bool value indicating whether to display a page in view or edit mode.
        /// </remarks>
        public const string EditModeKey = "cmspagemode";

        /// <summary>
        /// The key under which the currently requested url is temporarily stored in the <see cref="HttpContext.Items"/> collection.
        /// </summary>
        /// <remarks>
        /// It holds an string value containitng the RawUrl for the current requet.
        /// </remarks>
        public const string OriginalPathKey = "sf_originalpath";

        /// <summary>
        /// The key for selecting a different version of a specified url.
        /// </summary>
        /// <remarks>
        /// Will be used only if <see cref="ApprovalWorkflowHelper.HasIntermediateWorkflowState"/> is true.
        /// </remarks>
        public const string PageVersionKey = "pageversion";

        /// <summary>
        /// Keyname for storing a CmsHttpRequest object.
        /// </summary>
        public const string IsTemplate = "IsTemplate";

        /// <summary>
        /// Keyname for storing a CmsHttpRequest object.
        /// </summary>
        public const string StartUp = "StartUp";

        /// <summary>
        /// Keyname for storing selected request culture.
        /// </summary>
        /// <remarks>
        /// Occupied by <see cref="Telerik.Localization.Routing.RouteHandler"/> as well.
        /// </remarks>
        public const string CultureKey = "cmscurrcult";

        /// <summary>
        /// Used to initialize a control into Sitefinity.
        /// </summary>
        /// <remarks>
        /// Will be removed in next build versions!
        /// </remarks>
        public const string SitefinityCmsInitKey = "RadControlRandomNumber";

        #endregion

        #region Members

        /// <summary>
        /// Keyed by "eventName_key"; created lazily under syncRoot on first subscription and left
        /// null until then.
        /// </summary>
        private static Dictionary<string, ExternalEventNode> externalEventsSubscribers;

        /// <summary>
        /// Shared lock for the subscriber map and the lazy extension lists.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// The entry point of the public (front-end) section of Sitefinity.
        /// </summary>
        public static readonly string PublicEntryPoint;

        /// <summary>
        /// The entry point of the edit mode of Sitefinity.
        /// </summary>
        public static readonly string EditEntryPoint;

        /// <summary>
        /// The entry point of the preview mode of Sitefinity.
        /// </summary>
        public static readonly string PreviewEntryPoint;

        /// <summary>
        /// The application path.
        /// </summary>
        public static readonly string LowerApplicationPath;

        /// <summary>
        /// The (virtual) Sitefinity root.
        /// </summary>
        /// <remarks>
        /// Equals <see cref="LowerApplicationPath"/> if Sitefinity is installed on the root.
        /// </remarks>
        public static readonly string SitefinityRoot;

        /// <summary>
        /// The default document of Sitefinity.
        /// </summary>
        public static readonly string DefaultDocumentUrl;

        /// <summary>
        /// The path to the admin folder of Sitefinity.
        /// </summary>
        public static readonly string LowerAdminPath;

        /// <summary>
        /// The login url.
        /// </summary>
        public static readonly string LoginUrl;

        /// <summary>
        /// The extesion used for non-template Sitefinity pages.
        /// </summary>
        public static readonly string PageExtension;

        /// <summary>
        /// The extension used for Sitefinity templates.
        /// </summary>
        public static readonly string TemplateExtension;

        /// <summary>
        /// The folder containing all master pages.
        /// </summary>
        public static readonly string MasterPageFolder;

        /// <summary>
        /// The default theme name.
        /// </summary>
        public static readonly string AdminTheme = "default";

        /// <summary>
        /// Indicates whether Sitefinity is configured to use clean Urls.
        /// </summary>
        public static readonly bool AllowExtensionless;

        /// <summary>
        /// Indicates whether extensionless Urls will be handled by Sitefinity.
        /// </summary>
        public static readonly bool HandleAllExtensions;

        /// <summary>
        /// Indicates whether to use secure connection for specific section(s) of the application.
        /// </summary>
        public static readonly Telerik.Cms.Configuration.SslRedirection SslRedirection;

        /// <summary>
        /// Stores the value of Sf404PostbackExtension, used for sf404.aspx custom 404 pages.
        /// </summary>
        internal static readonly string Sf404PostbackExtension;

        /// <summary>
        /// The defined extensions which need to be linked to Sitefinity's main module.
        /// </summary>
        /// <remarks>
        /// Should be in form such as ".htm," ".asmx"
        /// </remarks>
        private static List<string> extensions;

        /// <summary>
        /// The defined extensions which need to be linked to Sitefinity's svc handler.
        /// </summary>
        /// <remarks>
        /// Should be in form such as ".asmx"
        /// </remarks>
        private static List<string> servicesExtensions;

        /// <summary>
        /// Holds the cached path separator.
        /// </summary>
        private static string pathSeparator;

        /// <summary>
        /// Holds a reference to the <see cref="CmsHttpModule"/> instance,
        /// used my routing and all other request processing routines.
        /// </summary>
        private static CmsHttpModule cmsHttpModule;

        #endregion

        #region IUrlService members

        string IUrlService.ResolveLanguageUrl(string url)
        {
            return ResolveUrl(url);
        }

        string IUrlService.ResolveLanguageUrl(string url, System.Globalization.CultureInfo culture)
        {
            return ResolveLanguageUrl(url, culture);
        }

        string IUrlService.UnresolveLanguageUrl(string url)
        {
            return UnresolveLanguageUrl(url);
        }

        string IUrlService.UnresolveLanguageUrl(string url, out string languageCode)
        {
            return UnresolveLanguageUrl(url, out languageCode);
        }

        bool IUrlService.SetCurrentCulture(HttpContext context, bool rewritePath)
        {
            return SetCurrentCulture(context, rewritePath);
        }

        #endregion

        #region IUrlContextService properties

        public ICmsUrlContext GetUrlContext(Guid pageId)
        {
            return UrlHelper.GetUrl(pageId);
        }

        void IUrlService.SubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler)
        {
            SubscribeExternalEvent(eventKey, eventHandler);
        }

        void IUrlService.UnsubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler)
        {
            UnsubscribeExternalEvent(eventKey, eventHandler);
        }

        #endregion

        #region static constructor

        static UrlHelper()
        {
            // Lower-cased with a trailing slash so the derived paths can be joined by plain
            // concatenation and compared as prefixes.
            string appPath = HostingEnvironment.ApplicationVirtualPath.ToLower();
            appPath = VirtualPathUtility.AppendTrailingSlash(appPath);
            string sitefinityRoot = ConfigHelper.Handler.SitefinityRoot.ToLower();
            // The configured root is made relative to the app, e.g. app "/site/" and root "/Cms"
            // give "/site/cms/".
            sitefinityRoot = VirtualPathUtility.AppendTrailingSlash(appPath + sitefinityRoot.TrimStart('/'));

            UrlHelper.LowerApplicationPath = appPath;
            UrlHelper.SitefinityRoot = sitefinityRoot;
            UrlHelper.DefaultDocumentUrl = appPath + ConfigHelper.Handler.DefaultDocument.ToLower();
            UrlHelper.LowerAdminPath = sitefinityRoot + "admin/";
            UrlHelper.LoginUrl = sitefinityRoot + ConfigHelper.Handler.LoginPage.ToLower();
            UrlHelper.PublicEntryPoint = sitefinityRoot + ConfigHelper.Handler.PublicEntryPoint.ToLower();
            UrlHelper.EditEntryPoint = UrlHelper.LowerAdminPath + ConfigHelper.Handler.EditEntryPoint.ToLower();
            UrlHelper.PreviewEntryPoint = UrlHelper.LowerAdminPath  + ConfigHelper.Handler.PreviewEntryPoint.ToLower();
            UrlHelper.MasterPageFolder = appPath + "App_Master/";
            UrlHelper.PageExtension = ConfigHelper.Handler.PageExtension.ToLower();
            UrlHelper.TemplateExtension = ConfigHelper.Handler.TemplateExtension.ToLower();
            SslRedirection = ConfigHelper.Handler.SslRedirection;

            // When no page extension is configured, ".sf404.aspx" is used instead.
            UrlHelper.Sf404PostbackExtension = UrlHelper.PageExtension.Length > 0 ? UrlHelper.PageExtension : ".sf404.aspx";

            UrlHelper.AllowExtensionless = ConfigHelper.Handler.AllowExtensionless;
            UrlHelper.HandleAllExtensions = ConfigHelper.Handler.HandleAllExtensions;

            // Runs once per AppDomain, on first use of UrlHelper, registering an instance that
            // forwards the interface calls to the static methods.
            UrlServices.RegisterService("LanguageService", new UrlHelper());
        }

        #endregion

        /// <summary>
        /// Holds the handlers for one event key; IsEmpty lets unsubscription drop nodes with no
        /// handlers left.
        /// </summary>
        protected class ExternalEventNode
        {
            public event EventHandler<ExternalEventArgs> Fire;

            public void OnFire(object sender, ExternalEventArgs e)
            {
                if(Fire != null)
                    Fire(sender, e);
            }

            public bool IsEmpty
            {
                get
                {
                    return Fire == null;
                }
            }
        }

        /// <summary>
        /// Used to decorate the CmsModule, this way we are able to access it in static methods of the UrlHelper class
        /// </summary>
        public static void Initialize(CmsHttpModule cmsModule)
        {
            // instantiate a CMS manager in order to trigger the provider initialization
            new Telerik.Cms.CmsManager();
            // Stored statically so SetCurrentCulture can reach the module; until set,
            // SetCurrentCulture returns false.
            cmsHttpModule = cmsModule;
        }
        
        /// <summary>
        /// Should be invoked on app restart in order to release the reference to the <see cref="CmsHttpModule"/> instance.
        /// </summary>
        public static void Uninitialize()
        {
            // Dropping the reference makes SetCurrentCulture return false until Initialize runs
            // again.
            cmsHttpModule = null;
        }

        /// <summary>
        /// Key is eventName + "_" + key, so ("Save", "Page") reaches subscribers of "Save_Page";
        /// with no subscribers nothing happens.
        /// </summary>
        public static void FireExternalEvent(object sender, string eventName, string key, object data)
        {
            // Read without syncRoot, unlike subscribe and unsubscribe.
            if (externalEventsSubscribers != null && externalEventsSubscribers.Count > 0)
            {
                string eventKey = eventName + "_" + key;

                ExternalEventNode node = null;
                if (externalEventsSubscribers.TryGetValue(eventKey, out node))
                {
                    node.OnFire(sender, new ExternalEventArgs(data));
                }
            }
        }


        public static void SubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler)
        {
            ExternalEventNode node;

            lock (syncRoot)
            {
                if (externalEventsSubscribers == null)
                    externalEventsSubscribers = new Dictionary<string, ExternalEventNode>();


                if (!externalEventsSubscribers.TryGetValue(eventKey, out node))
                {
                    node = new ExternalEventNode();
                    externalEventsSubscribers.Add(eventKey, node);
                }

                // Subscribing the same handler twice adds it twice, so it runs twice per fire.
                node.Fire += eventHandler;
            }
        }

        public static void UnsubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler)
        {
            ExternalEventNode node;
            lock (syncRoot)
            {
                if (externalEventsSubscribers == null)
                    return;

                if (externalEventsSubscribers.TryGetValue(eventKey, out node))
                {
                    node.Fire -= eventHandler;
                    // The node is removed when its last handler goes, so the map holds only keys
                    // with live handlers.
                    if (node.IsEmpty)
                        externalEventsSubscribers.Remove(eventKey);
                }
            }
        }

        #region Public static methods

        /// <summary>
        /// Gets the web site project name.
        /// </summary>
        /// <returns>The name of the web site project.</returns>
        public static string GetProjectName()
        {
            // A configured name wins; otherwise the app path, or the host name for an app at "/".
            string projectName = ConfigHelper.Handler.ProjectName;
            if (!string.IsNullOrEmpty(projectName))
                return projectName;

            projectName = HttpContext.Current.Request.ApplicationPath;
            if (projectName == "/")
            {
                return HttpContext.Current.Request.Url.Host;
            }
            else
            {
                return projectName;
            }
        }

        #endregion

        #region Public static properties

        /// <summary>
        /// Gets the value of CmsConfigurationSection.Sitemap.PathSeparator.
        /// </summary>
        /// <value>Path separator for the Sitemap</value>
        public static string PathSeparator
        {
            get
            {
                if (String.IsNullOrEmpty(UrlHelper.pathSeparator))
                    UrlHelper.pathSeparator = ConfigHelper.Handler.PathSeparator;

                return UrlHelper.pathSeparator;
            }
        }

        /// <summary>
        /// Gets a simple <see cref="HomePageInfo"/> object for the current web site.
        /// </summary>
        /// <value>An anonymous object containig ID and Url.</value>
        public static HomePageInfo HomePage
        {
            get
            {
                // Cached app-wide under "sf_HomePageInfo"; an invalid result is cached too, kept
                // only until the "SetHomePage" command dependency fires.
                HomePageInfo homePageObject = (HomePageInfo)HttpRuntime.Cache.Get("sf_HomePageInfo");
                if (homePageObject == null)
                {
                    homePageObject = new HomePageInfo();
                    CacheDependency dependency = new Telerik.Cms.Caching.CmsCommandCacheDependency("SetHomePage");
                    // A valid home page also expires the entry when that page is updated, deleted
                    // or moved.
                    if (homePageObject.IsValid)
                    {
                        AggregateCacheDependency dependencies = new AggregateCacheDependency();
                        dependencies.Add(
                            dependency,
                            new Telerik.Cms.Caching.CmsPageCacheDependency(homePageObject.ID, "UpdatePage", "DeletePage", "ParentChanged")
                        );

                        dependency = dependencies;
                    }
                    HttpRuntime.Cache.Insert("sf_HomePageInfo", homePageObject, dependency);
                }

                return homePageObject;
            }
        }

        /// <summary>
        /// Gets a list with defined extensions which need to be linked to Sitefinity's main module.
        /// </summary>
        /// <remarks>
        /// Contains elements such as ".htm", "asmx"
        /// </remarks>
        public static IList<string> Extensions
        {
            get
            {
                if (UrlHelper.extensions == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock so two first callers do not both build the
                        // list.
                        if (UrlHelper.extensions == null)
                        {
                            // Assigned before it is filled, so another thread passing the unlocked
                            // check can see a partly built list.
                            UrlHelper.extensions = new List<string>();

                            string extensionsString = ConfigHelper.Handler.AdditionalExtensions;
                            if (!string.IsNullOrEmpty(extensionsString))
                            {
                                // Comma-separated config; each item is trimmed, and an empty item
                                // between commas stays as an empty string.
                                string[] extensionsArray = extensionsString.Split(',');
                                if (extensionsArray.Length > 0)
                                {
                                    foreach (string e in extensionsArray)
                                        UrlHelper.extensions.Add(e.Trim());
                                }
                            }
                        }
                    }
                }
                return UrlHelper.extensions;
            }
        }

        /// <summary>
        /// Gets a list with defined extensions which need to be linked to Sitefinity's svc handler.
        /// </summary>
        /// <remarks>
        /// Contains elements such as "asmx"
        /// </remarks>
        internal static IList<string> ServicesExtensions
        {
            get
            {
                if (UrlHelper.servicesExtensions == null)
                {
                    lock (syncRoot)
                    {
                        if (UrlHelper.servicesExtensions == null)
                        {
                            UrlHelper.servicesExtensions = new List<string>();

                            string extensionsString = ConfigHelper.Handler.WebServicesExtensions;
                            if (!string.IsNullOrEmpty(extensionsString))
                            {
                                // Same parsing as Extensions: split on commas, trimmed, empty
                                // items kept.
                                string[] extensionsArray = extensionsString.Split(',');
                                if (extensionsArray.Length > 0)
                                {
                                    foreach (string e in extensionsArray)
                                        UrlHelper.servicesExtensions.Add(e.Trim());
                                }
                            }
                        }
                    }
                }
                return UrlHelper.servicesExtensions;
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Gets the url of the page identified by the specified id.
        /// </summary>
        /// <param name="pageId">The id of the page.</param>
        /// <returns>An url context object</returns>
        public static ICmsUrlContext GetUrl(Guid pageId)
        {
            return CmsSiteMap.Provider.GetUrlContext(pageId);
        }

        /// <summary>
        /// Gets the url context of the specified.
        /// </summary>
        /// <param name="url">The absolute url.</param>
        /// <returns>An <see cref="ICmsUrlContext"/> object containing all metainformation about the url.</returns>
        public static ICmsUrlContext GetUrl(string url)
        {
            return GetUrl(url, false);
        }

        /// <summary>
        /// Gets the url context of the specified.
        /// </summary>
        /// <param name="url">The absolute url.</param>
        /// <returns>An <see cref="ICmsUrlContext"/> object containing all metainformation about the url.</returns>
        public static ICmsUrlContext GetUrl(string url, bool skipSvcs)
        {
            return CmsSiteMap.Provider.GetUrlContext(url, skipSvcs);
        }

        /// <summary>
        /// Caches the url rewrite service context for the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="context">The context to cache.</param>
        internal static void CacheUrlRewriteServiceItem(string path, CachedUrlRewriteServiceContext context)
        {
            CmsSiteMap.Provider.CacheUrlRewriteServiceItem(path, context);
        }

        /// <summary>
        /// Gets the url for the current request removing all of the query string keys specified in Request.KeysToRemove collection.
        /// </summary>
        /// <returns>The original url</returns>
        public static string GetOriginalUrl(CmsPageBase page)
        {
            // Only strips keys when both a key list and an original query string exist; otherwise
            // the untouched raw url is returned.
            if (page.KeysToRemove != null && !String.IsNullOrEmpty(page.CmsRequest.OriginalQueryString))
            {
                HttpUrlQuery originalUrlQuery = new HttpUrlQuery(page.CmsRequest.OriginalQueryString);
                foreach (string key in page.KeysToRemove)
                    originalUrlQuery.Remove(key);

                return page.CmsRequest.OriginalPath + originalUrlQuery.ToString();
            }

            return page.CmsRequest.OriginalRawUrl;
        }

        /// <summary>
        /// Resolves the specified Sitefinity virtual path.
        /// </summary>
        /// <example>
        /// When the path is given containing ~ to point to the Sitefinity root folder
        /// this method will return the path relative to the base directory of Sitefinity (ie. the app_physical directory)
        /// </example>
        /// <param name="url">The url to resolve.</param>
        /// <returns>The resolved url (absolute web path)</returns>
        public static string ResolveUrl(string url)
        {
            return UrlHelper.ResolveLanguageUrl(url);
        }

        /// <summary>
        /// Converts a web path (e.g. ~/MyFolder) to a relative path for the Sitefinity context (e.g. /myapp/MyFolder).
        /// </summary>
        /// <param name="path">The web path to unresolve</param>
        /// <returns>The unresolved path (relative to Sitefinity's root directory)</returns>
        public static string UnresolveUrl(string path)
        {
            return UrlHelper.UnresolveLanguageUrl(path);
        }

        #endregion

        #region Language service

        /// <summary>
        /// Resolves an absolute virtual path from either an absolute virtual path or a relative path name.
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="url">The url to resolve.</param>
        /// <returns>The resolved language url</returns>
        public static string ResolveLanguageUrl(string url)
        {
            // Uses the culture stored for this request under CultureKey; a missing entry gives
            // null, which leaves the url unchanged apart from url mapping.
            return UrlHelper.ResolveLanguageUrl(url, (System.Globalization.CultureInfo)HttpContext.Current.Items[CultureKey], false);
        }

        /// <summary>
        /// Resolves an absolute virtual path from either an absolute virtual path or a relative path name.
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="url">The url to resolve.</param>
        /// <returns>The resolved language url</returns>
        public static string ResolveLanguageUrl(string url, System.Globalization.CultureInfo culture)
        {
            return UrlHelper.ResolveLanguageUrl(url, culture, true);
        }

        /// <summary>
        /// Resolves an absolute virtual path from either an absolute virtual path or a relative path name.
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="url">The url to resolve.</param>
        /// <param name="explicitResolve">Flag whether the call is done explicitly by client script of the local request should be considered.</param>
        /// <returns>The resolved language url</returns>
        ///<remarks>
        ///Used for explicit url resolving when the BrowserLanguageEnabled key is set to false
        ///</remarks>
        public static string ResolveLanguageUrl(string url, System.Globalization.CultureInfo culture, bool explicitResolve)
        {
            return UrlHelper.ResolveLanguageUrl(url, null, culture, explicitResolve);
        }

        /// <summary>
        /// Resolves an absolute virtual path from either an absolute virtual path or a relative path name.
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="request">The CMS HTTP request to use when resolving the url.</param>
        /// <param name="culture">The culture information.</param>
        /// <returns>The resolved language url</returns>
        public static string ResolveLanguageUrl(CmsHttpRequest request, System.Globalization.CultureInfo culture)
        {
            return UrlHelper.ResolveLanguageUrl(request.ToString(), request, culture, true);
        }

        /// <summary>
        /// Resolves an absolute virtual path from either an absolute virtual path or a relative path name.
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="request">The CMS HTTP request to use when resolving the url.</param>
        /// <param name="culture">The culture information.</param>
        /// <param name="explicitResolve">Flag whether the call is done explicitly by client script of the local request should be considered.</param>
        /// <returns>The resolved language url</returns>
        ///<remarks>
        ///Used for explicit url resolving when the BrowserLanguageEnabled key is set to false
        ///</remarks>
        public static string ResolveLanguageUrl(CmsHttpRequest request, System.Globalization.CultureInfo culture, bool explicitResolve)
        {
            return UrlHelper.ResolveLanguageUrl(request.ToString(), request, culture, explicitResolve);
        }

        /// <summary>
        /// Resolves an absolute virtual path from either an absolute virtual path or a relative path name.
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="url">The url to resolve.</param>
        /// <param name="request">The CMS HTTP request to use when resolving the url.</param>
        /// <param name="explicitResolve">Flag whether the call is done explicitly by client script of the local request should be considered.</param>
        /// <returns>The resolved language url</returns>
        ///<remarks>
        ///Used for explicit url resolving when the BrowserLanguageEnabled key is set to false
        ///</remarks>
        internal static string ResolveLanguageUrl(string url, CmsHttpRequest request, System.Globalization.CultureInfo culture, bool explicitResolve)
        {
            // Url mapping is applied first, so the language marker goes onto the mapped path.
            if (CmsUrlMappingManager.Enabled)
            {
                HttpContext context = HttpContext.Current;
                if (context != null)
                {
                    url = CmsUrlMappingManager.ResolvePath(url, context);
                }
            }

            // No language marker is added when persistence is off, there is no culture, the url is
            // empty, or the url is already absolute.
            if (Telerik.Localization.LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None &&
                culture != null && !string.IsNullOrEmpty(url) && !Telerik.Web.UrlPath.IsAbsolute(url))
            {
                // The invariant culture means the default culture if the client language is set
                // automatically, otherwise the url is left as is.
                if (System.Globalization.CultureInfo.InvariantCulture.Equals(culture))
                {
                    if (Telerik.Localization.LocalizationManager.AutoSetClientLanguage)
                    {
                        culture = Telerik.Localization.LocalizationManager.DefaultCulture;
                    }
                    else
                    {
                        return url;
                    }
                }

                // The default culture gets no marker unless AutoSetClientLanguage is on.
                if (Telerik.Localization.LocalizationManager.AutoSetClientLanguage || !culture.Equals(Telerik.Localization.LocalizationManager.DefaultCulture))
                {
                    if (!Telerik.Localization.Configuration.ConfigHelper.Handler.AllowSpecificCultures && !culture.IsNeutralCulture)
                    {
                        // Without specific cultures allowed, a specific culture climbs to its
                        // neutral ancestor, e.g. "en-US" becomes "en".
                        while (!culture.IsNeutralCulture)
                        {
                            culture = culture.Parent;
                        }
                    }

                    string segment = culture.Name;

                    switch (Telerik.Localization.Configuration.ConfigHelper.Handler.PersistenceMode)
                    {
                        case Localization.Configuration.PersistenceMode.QueryString:
                            segment += "/";
                            // A url already holding "/en/" is returned as is, so resolving twice
                            // adds no second marker.
                            if (url.IndexOf("/" + segment) > -1)
                            {
                                return url;
                            }
                            // A request at the application root gets the marker appended after its
                            // path, with the query string kept.
                            if (request != null && request.PathSegments.Length == CmsHttpRequest.ApplicationSegments.Length && request.Path.StartsWith(HostingEnvironment.ApplicationVirtualPath, StringComparison.OrdinalIgnoreCase))
                            {
                                return request.Path + "/" + segment + request.QueryStirng.ToString();
                            }
                            if (url.StartsWith("~/"))
                            {
                                // "~/news" becomes "~/en/news".
                                return url.Insert(2, segment);
                            }
                            if (url.StartsWith(UrlHelper.LowerApplicationPath, StringComparison.OrdinalIgnoreCase))
                            {
                                // With app path "/site/", "/site/news" becomes "/site/en/news".
                                return url.Insert(UrlHelper.LowerApplicationPath.Length, segment);
                            }
                            if (url.StartsWith("/"))
                            {
                                return url.Insert(1, segment);
                            }
                            // A relative path gets the marker prefixed, e.g. "news" becomes
                            // "en/news".
                            return segment + url;

                        case Localization.Configuration.PersistenceMode.Cookie:
                            {
                                int indexOfQueryString = url.IndexOf("?");

                                // Cookie mode carries the language in the "sflang" query key,
                                // replacing an existing value rather than adding a second one.
                                if (indexOfQueryString == -1)
                                    return url + "?sflang=" + segment;

                                HttpUrlQuery redirectUrlQuery = new HttpUrlQuery(url.Substring(indexOfQueryString));

                                if (redirectUrlQuery.Contains("sflang"))
                                {
                                    redirectUrlQuery["sflang"] = segment;
                                    return url.Substring(0, indexOfQueryString) + redirectUrlQuery.ToString();
                                }
                                else
                                {
                                    return url + "&sflang=" + segment;
                                }
                            }

                        case Localization.Configuration.PersistenceMode.DomainMapping:
                            {
                                if (explicitResolve)
                                {
                                    string languageDomain = Telerik.Localization.LocalizationManager.GetMappingKey(segment);

                                    // Only when a domain is mapped for the language and differs
                                    // from the current host does the url become absolute on that
                                    // domain.
                                    if (!languageDomain.Equals(segment))
                                    {
                                        Uri uri = HttpContext.Current.Request.Url;
                                        string mappedDomain = uri.Host;

                                        if (!mappedDomain.Equals(languageDomain))
                                        {
                                            return Telerik.Web.UrlPath.CreateAbsoluteUrl(uri, languageDomain, url);
                                        }
                                    }
                                }

                                return url;
                            }

                        case Localization.Configuration.PersistenceMode.SubdomainMapping:
                            {
                                if (explicitResolve)
                                {
                                    Uri uri = HttpContext.Current.Request.Url;
                                    // The last dot-separated label of the host is treated as the
                                    // language subdomain, e.g. "site.en" yields "en".
                                    int lastDotIndex = uri.Host.LastIndexOf('.');
                                    if (lastDotIndex != -1 && lastDotIndex < uri.Host.Length)
                                    {
                                        string subdomain = uri.Host.Substring(lastDotIndex + 1);

                                        //Needed to check if it is the language subdomain. If not, the default culture should be appended
                                        //Could be a static folder
                                        System.Globalization.CultureInfo extractedCulture = null;
                                        if (!Telerik.Localization.LocalizationManager.TryGetCulture(subdomain, out extractedCulture))
                                        {
                                            // If that label is not a known culture, the switch is
                                            // left and the url returned unchanged.
                                            break;
                                        }
                                        //Changing the existing subdomain
                                        string languageSubdomain = Telerik.Localization.LocalizationManager.GetMappingKey(segment);
                                        // Swaps the last host label for the mapped key of the
                                        // target language.
                                        string changedDomain = uri.Host.Substring(0, lastDotIndex) + "." + languageSubdomain;
                                        return Telerik.Web.UrlPath.CreateAbsoluteUrl(uri, changedDomain, url);
                                    }
                                }

                                return url;
                            }
                    }
                }
            }
            return url;
        }

        /// <summary>
        /// Converts a url (e.g. ~/MyFolder) to a relative path for the Sitefinity context (e.g. /myapp/MyFolder).
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="path">The web path to unresolve</param>
        /// <returns>The unresolved path (relative to Sitefinity's root directory)</returns>
        public static string UnresolveLanguageUrl(string path)
        {
            System.Globalization.CultureInfo culture;
            return UrlHelper.UnresolveLanguageUrl(path, out culture);
        }

        /// <summary>
        /// Converts a url (e.g. ~/MyFolder) to a relative path for the Sitefinity context (e.g. /myapp/MyFolder).
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="path">The web path to unresolve</param>
        /// <returns>The unresolved path (relative to Sitefinity's root directory)</returns>
        public static string UnresolveLanguageUrl(string path, out string languageCode)
        {
            System.Globalization.CultureInfo culture;

            string unresolvedPath = UrlHelper.UnresolveLanguageUrl(path, out culture);
            languageCode = culture != null ? culture.Name : null;

            return unresolvedPath;
        }

        /// <summary>
        /// Converts a url (e.g. ~/MyFolder) to a relative path for the Sitefinity context (e.g. /myapp/MyFolder).
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="path">The web path to unresolve</param>
        /// <param name="selectedCulture">The language identifier of the language embedded in the resolved url</param>
        /// <returns>The unresolved path (relative to Sitefinity's root directory)</returns>
        public static string UnresolveLanguageUrl(string path, out System.Globalization.CultureInfo selectedCulture)
        {
            return UrlHelper.UnresolveLanguageUrl(path, null, out selectedCulture);
        }

        /// <summary>
        /// Converts a url (e.g. ~/MyFolder) to a relative path for the Sitefinity context (e.g. /myapp/MyFolder).
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="cmsRequest">The CMS HTTP request to use when unresolving the url.</param>
        /// <param name="selectedCulture">The language identifier of the language embedded in the resolved url</param>
        /// <returns>The unresolved path (relative to Sitefinity's root directory)</returns>
        public static string UnresolveLanguageUrl(CmsHttpRequest cmsRequest, out System.Globalization.CultureInfo selectedCulture)
        {
            return UrlHelper.UnresolveLanguageUrl(cmsRequest.ToString(), cmsRequest, out selectedCulture);
        }

        /// <summary>
        /// Converts a url (e.g. ~/MyFolder) to a relative path for the Sitefinity context (e.g. /myapp/MyFolder).
        /// The resolved url depends on the current language and the configured language persistence mode.
        /// </summary>
        /// <param name="path">The web path to unresolve</param>
        /// <param name="cmsRequest">The CMS HTTP request to use when unresolving the url.</param>
        /// <param name="selectedCulture">The language identifier of the language embedded in the resolved url</param>
        /// <returns>The unresolved path (relative to Sitefinity's root directory)</returns>
        internal static string UnresolveLanguageUrl(string path, CmsHttpRequest cmsRequest, out System.Globalization.CultureInfo selectedCulture)
        {
            selectedCulture = null;
            string unresolvedUrl = null;
            string languageId = null;

            HttpContext context = HttpContext.Current;
            // A trailing slash is ensured so Substring below strips the whole app path prefix; an
            // app-relative path (~/de/news) keeps its "~/".
            string applicationPath = path.StartsWith("~/") ? "~/" : UrlPath.AppendSlashToPathIfNeeded(context.Request.ApplicationPath);

            switch (Telerik.Localization.Configuration.ConfigHelper.Handler.PersistenceMode)
            {
                case Localization.Configuration.PersistenceMode.QueryString:
                    #region QueryString persistence mode

                    // A path shorter than the app path is not unresolved; the original path is
                    // returned.
                    if (path.Length >= applicationPath.Length)
                    {
                        unresolvedUrl = path.Substring(applicationPath.Length);
                        if (unresolvedUrl.Length > 1)
                        {
                            // With separator "/", "en/news" gives language "en" and remainder
                            // "news"; a segment-free "en" with no dot counts as a language alone.
                            int pathSeparatorIndex = unresolvedUrl.IndexOf(UrlHelper.PathSeparator);
                            if (pathSeparatorIndex != -1)
                            {
                                languageId = unresolvedUrl.Substring(0, pathSeparatorIndex).ToLower();
                            }
                            else if (unresolvedUrl.IndexOf('.') == -1)
                            {
                                languageId = unresolvedUrl.ToLower();
                            }

                            if (languageId != null && Telerik.Localization.LocalizationManager.TryGetCulture(languageId, out selectedCulture))
                            {
                                // A known language is removed from the path; an unknown first
                                // segment makes the method return the input path unchanged.
                                if (pathSeparatorIndex != -1)
                                {
                                    unresolvedUrl = unresolvedUrl.Substring(pathSeparatorIndex + UrlHelper.PathSeparator.Length);
                                }
                                else
                                {
                                    unresolvedUrl = string.Empty;
                                }
                            }
                            else
                            {
                                unresolvedUrl = null;
                            }
                        }
                        else
                        {
                            unresolvedUrl = null;
                        }
                    }
                    break;

                    #endregion

                case Localization.Configuration.PersistenceMode.Cookie:
                    #region Cookie persistence mode

                    if (cmsRequest == null)
                    {
                        // Without a request, one is built from the path so its "sflang" query
                        // value can be read; the path itself is returned unchanged.
                        cmsRequest = new CmsHttpRequest(path);
                    }
                    languageId = cmsRequest.QueryStirng["sflang"];
                    if (!string.IsNullOrEmpty(languageId))
                    {
                        Telerik.Localization.LocalizationManager.TryGetCulture(languageId.ToLower(), out selectedCulture);
                    }
                    break;

                    #endregion

                case Localization.Configuration.PersistenceMode.SubdomainMapping:
                    #region Subdomain mapping persistence mode

                    // The last host label is the language candidate; a host with no dot yields no
                    // culture.
                    string[] hostSplit = context.Request.Url.Host.Split(new char[] { '.' });

                    if (hostSplit.Length > 1)
                    {
                        Telerik.Localization.LocalizationManager.TryGetCulture(hostSplit[hostSplit.Length - 1].ToLower(), out selectedCulture);
                    }
                    break;

                    #endregion

                case Localization.Configuration.PersistenceMode.DomainMapping:
                    #region Domain mapping persistence mode

                    string currentDomain = context.Request.Url.Host;
                    // In domain mode the whole host name, lower-cased, is looked up as the culture
                    // key.
                    Telerik.Localization.LocalizationManager.TryGetCulture(currentDomain.ToLower(), out selectedCulture);
                    break;

                    #endregion
            }

            // Only QueryString mode changes the path; every other mode returns the input path with
            // just the culture set.
            if (unresolvedUrl != null)
            {
                return applicationPath + unresolvedUrl;
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Sets the current culture based on the CMS context.
        /// It also rewrites Path and RawUrl to not contain language segments.
        /// </summary>
        /// <param name="context">The HttpContext instance, holding the request data</param>
        /// <param name="rewritePath">Used to indicate whether to rewrite or not the path. 
        /// If the CMS context cannot be set the path will be always rewritten!</param>
        /// <returns>True if the culture has been successfully set and the path rewritten</returns>
        public static bool SetCurrentCulture(HttpContext context, bool rewritePath)
        {
            CmsHttpRequest cmsRequest = CmsHttpRequest.Current;

            if (UrlHelper.cmsHttpModule != null && context != null && cmsRequest != null)
            {
                if (UrlHelper.cmsHttpModule.SetCurrentCulture(context, cmsRequest))
                {
                    if (rewritePath)
                    {
                        // The url is rewritten only when culture resolution changed the request
                        // path.
                        if (cmsRequest.IsPathChanged)
                            UrlHelper.cmsHttpModule.RewriteURL(
                                cmsRequest.ToString(),
                                false
                            );
                    }

                    return true;
                }
            }

            return false; //cannot get cms context
        }

        #endregion

        #region GetThemes() / GetMasterPages() methods

        /// <summary>
        /// Gets the list of the available themes.
        /// </summary>
        /// <returns></returns>
        public static IList<string> GetThemes()
        {
            if (HostingEnvironment.IsHosted && HttpContext.Current != null)
            {
                #region GetThemes

                // The list is cached under "ProjectThemes" with a dependency on the App_Themes
                // folder, so adding or removing a theme folder clears it.
                if (HttpContext.Current.Cache["ProjectThemes"] != null)
                {
                    // A cache hit returns the cached List itself rather than a read-only wrapper.
                    return (List<string>)HttpRuntime.Cache["ProjectThemes"];
                }

                List<string> themesList = new List<string>();


                string themesPath = HttpContext.Current.Server.MapPath("~/App_Themes");

                DirectoryInfo themesDir = new DirectoryInfo(themesPath);
                // If App_Themes does not exist, an empty list is returned and nothing is cached.
                if (themesDir != null && themesDir.Exists)
                {
                    foreach (DirectoryInfo themeDir in themesDir.GetDirectories())
                    {
                        themesList.Add(themeDir.Name);
                    }

                    HttpContext.Current.Cache.Insert(
                        "ProjectThemes",
                        themesList,
                        new CacheDependency(themesPath));
                }

                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(themesList);


                #endregion
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Gets the list with the defined masterpages. 
        /// </summary>
        /// <returns>An <see cref="IList&lt;String>"/> object containing the file names without paths.</returns>
        public static IList<string> GetMasterPages()
        {
            List<string> masterPages = new List<string>();

            // Outside a hosted request an empty list is returned.
            if (HostingEnvironment.IsHosted && HttpContext.Current != null)
            {
                DirectoryInfo masterDir = new DirectoryInfo(HttpContext.Current.Server.MapPath("~/App_Master"));

                if (masterDir != null)
                {
                    foreach (FileInfo master in masterDir.GetFiles("*.master"))
                    {
                        // "dummy.master" is never listed, in any letter case.
                        if (!"dummy.master".Equals(master.Name, StringComparison.OrdinalIgnoreCase))
                            masterPages.Add(master.Name);
                    }
                }
            }
            return masterPages;
        }

        #endregion

        #region Methods for handling c/u cycle

        /// <summary>
        /// Gets the raw url of the current request without its query string.
        /// </summary>
        public static string GetRequestedPath()
        {
            string originalUrl = HttpContext.Current.Request.RawUrl;
            // Everything from the first "?" on is dropped, e.g. "/site/page.aspx?x=1" gives
            // "/site/page.aspx".
            int queryIndex = originalUrl.IndexOf('?');

            if (queryIndex > -1)
                originalUrl = originalUrl.Substring(0, queryIndex);

            return originalUrl;
        }

        #endregion

        #region HomePage Extension Class

        /// <summary>
        /// Defines a home page object
        /// </summary>
        public class HomePageInfo
        {
            public HomePageInfo()
            {
                Telerik.Cms.CmsManager cmsManager = new Telerik.Cms.CmsManager();
                string pageId = cmsManager.GetVariable(Telerik.Cms.Variables.HomePageID);

                // With no stored id the object stays invalid with an empty Guid and null urls.
                if (!String.IsNullOrEmpty(pageId))
                {
                    Telerik.Cms.ICmsPage page = cmsManager.GetPage(new Guid(pageId)) as Telerik.Cms.ICmsPage;

                    if (page != null)
                    {
                        this.id = page.ID;
                        this.url = page.DefaultUrl.Url;
                        this.urlResolved = VirtualPathUtility.ToAbsolute(this.url);
                        this.valid = true;
                        return;
                    }

                    // A stored id that names no page is cleared, so later lookups do not retry it.
                    cmsManager.SetVariable(Telerik.Cms.Variables.HomePageID, string.Empty);
                }
            }

            private Guid id;
            public Guid ID
            {
                get { return this.id; }
            }

            private string url;
            public string Url
            {
                get { return this.url; }
            }

            private string urlResolved;
            public string UrlResolved
            {
                get { return this.urlResolved; }
            }

            private bool valid;
            public bool IsValid
            {
                get { return this.valid; }
            }
        }
        #endregion

    }
}
