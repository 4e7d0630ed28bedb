namespace Telerik.Cms.Web
{
    using System;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Security;
    using System.Configuration;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.Threading;
    using System.Globalization;
    using System.IO;
    using Telerik.Cms.Configuration;
    using System.Security.Principal;
    using Telerik.Caching;
    using Telerik.Cms.Resources;
    using Nolics.ORMapper.Base;
    using Telerik;
    using Telerik.Cms.Exceptions;
    using Telerik.Security.SystemEvents;
    using Telerik.Localization;
    using Telerik.Localization.Configuration;
    using ConfigHelper = Telerik.Cms.Configuration.ConfigHelper;
    using Telerik.Personalization;
    using Telerik.Web;

    public class CmsHttpModule : System.Web.IHttpModule
    {
        #region Instance Fields

        private HttpApplication application;
        
        /// <summary>
        /// List that contains the known extensions that will not be allowed for handling.
        /// </summary>
        /// <remarks>
        /// This extensions will not be processed if  UrlHelper.HandleAllExtensions = true
        /// </remarks>
        private IList<string> knownExtensionsExcludeList;
        
        #endregion

        /// <summary>
        /// Gets or sets the list that contains the known extensions that will not be allowed for handling.
        /// </summary>
        /// <remarks>
        /// This extensions will not be processed if  UrlHelper.HandleAllExtensions = true
        /// </remarks>
        /// <value>The known extensions exclude list.</value>
        protected IList<string> KnownExtensionsExcludeList
        {
            // The exclude list is built once on first use. Subclasses can change it by overriding
            // the factory method or assigning the property.
            get
            {
                if (this.knownExtensionsExcludeList == null)
                    this.knownExtensionsExcludeList = this.GreateKnownExtensionsExcludeList();
                return this.knownExtensionsExcludeList;
            }
            set
            {
                this.knownExtensionsExcludeList = value;
            }
        }
        
        #region Public Methods

        public void Dispose()
        {
        }


        
        public void Init(HttpApplication context)
        {
            this.application = context;

            // When the handler is disabled, the only work is sending requests to the startup
            // wizard. Modules and services are not loaded.
            if (ConfigHelper.Handler.Disabled)
            {
                context.BeginRequest += new EventHandler(context_BeginStartUpWizard);
                return;
            }
            UrlHelper.Initialize(this);
            ModuleManager.LoadModules(false);
            Telerik.Framework.ServiceHost.Initialize();

            context.BeginRequest += new EventHandler(BeginRequest);
            context.PostAuthenticateRequest += new EventHandler(context_PostAuthenticateRequest);
            context.AcquireRequestState += new EventHandler(context_AcquireRequestState);

            // Cached output is looked up after authentication, so protected pages are checked
            // before any cached copy is served.
            context.ResolveRequestCache += new EventHandler(this.context_ResolveRequestCache);
        }

        void context_AcquireRequestState(object sender, EventArgs e)
        {
            try
            {
                var httpApplication = (HttpApplication)sender;
                if (httpApplication.Context.User.Identity.IsAuthenticated)
                {
                    var session = httpApplication.Context.Session;
                    if (session == null)
                        return;

                    string preferredLanguage;
                    // The preferred language is read from personalization once per session and
                    // then cached in the session.
                    if (session["personalizedLanguage"] == null)
                    {
                        preferredLanguage = PersonalizationManager.DefaultInstance.GetGlobalValue<string>("preferredLanguage");
                        session["personalizedLanguage"] = preferredLanguage;
                    }
                    else
                        preferredLanguage = (string)session["personalizedLanguage"];

                    bool overridePreferredLanguage = false;
                    var url = httpApplication.Request.RawUrl.ToUpperInvariant();
                    // The admin override flag is read only on admin URLs and only when it parses
                    // as a boolean. It is then kept in the session so later requests honour it
                    // without the parameter.
                    if (url.Contains("/SITEFINITY/ADMIN/") && !String.IsNullOrEmpty(httpApplication.Request.QueryString["sfopl"]) && bool.TryParse(httpApplication.Request.QueryString["sfopl"], out overridePreferredLanguage))
                        session["overridePersonalizedLanguage"] = overridePreferredLanguage;

                    if (session["overridePersonalizedLanguage"] != null)
                        overridePreferredLanguage = (bool)session["overridePersonalizedLanguage"];

                    if (!overridePreferredLanguage && !String.IsNullOrEmpty(preferredLanguage))
                        this.SetCurrentCulture(CultureInfo.GetCultureInfo(preferredLanguage));
                }
            }
            catch(NullReferenceException)
            { }
            catch (HttpException)
            { }
        }

        /// <summary>
        /// Occurs when [resolve request cache ] to check for an existing, cached response that may service the request.
        /// </summary>
        ///<remarks>You may need to implement the OutputCache support there manually</remarks>      
        void context_ResolveRequestCache(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            // Only GET requests outside page edit or preview modes can be served from the output
            // cache. The cache key is the raw URL in lower case.
            if (OutputCache.Enabled && context.Request.HttpMethod == "GET" && context.Request.QueryString["cmspagemode"] == null)
            {
                CmsHttpRequest currentRequest = CmsHttpRequest.Current;
                if (CmsUrlContext.Current != null || (currentRequest != null && OutputCache.ValidateExtension(currentRequest.LongExtension)))
                {
                    CachedItem cachedItem = Telerik.Caching.OutputCache.Get(context.Request.RawUrl.ToLower());
                    if (cachedItem != null)
                    {
                        cachedItem.FillResponseInfo(context);
                        // A 304 status set from the cached headers means the client copy is
                        // current, so no body is written.
                        if (context.Response.StatusCode != 304)
                        {
                            if (cachedItem.Data is CustomResponseDataWriter)
                                ((CustomResponseDataWriter)cachedItem.Data).Write(context.Response);
                            else if (cachedItem.Data is byte[])
                                context.Response.BinaryWrite((byte[])cachedItem.Data);
                            else if (cachedItem.Data is string)
                                context.Response.Write((string)cachedItem.Data);
                            else
                                throw new NotSupportedException(String.Format("Not supported output cache type: {0}", cachedItem.Data.GetType()));
                        }

                        // Ends the pipeline so the page handler does not run again after the
                        // cached output is written.
                        application.CompleteRequest();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the BeginRequest event of the context control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void context_BeginStartUpWizard(object sender, EventArgs e)
        {
            string appPath = HttpContext.Current.Request.ApplicationPath.ToLower();
            if (appPath.EndsWith("/") == false)
            {
                appPath += "/";
            }

            string adminRoot = ConfigHelper.Handler.SitefinityRoot.ToLower();
            if (adminRoot.EndsWith("/") == false)
            {
                adminRoot += "/";
            }
            // Builds the wizard URL from the application path and the admin root, both in lower
            // case and ending with '/'. For example, "/site/" and "sitefinity/" give
            // "/site/sitefinity/cmsstartup.aspx".
            adminRoot = appPath + adminRoot.TrimStart('/');
            string startupWizardUrl = adminRoot + "cmsstartup.aspx";

            string filePath = HttpContext.Current.Request.FilePath;
            // Before setup, every .aspx request except the wizard itself is sent to the wizard.
            // Other file types, such as images and scripts, are left alone so the wizard page can
            // load them.
            int extensionIndex = filePath.IndexOf(".aspx");
            if (extensionIndex >= 0 && !filePath.Equals(startupWizardUrl))
            {
                HttpContext.Current.Response.Redirect(startupWizardUrl);
                HttpContext.Current.Response.End();
            }
        }
        #endregion

        private void context_PostAuthenticateRequest(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;

            CmsRequest request = CmsHttpRequest.Current as CmsRequest;
            if (request == null)
                return;

            ICmsUrlContext url = CmsUrlContext.Current;

            bool isAuthenticated = IsAuthenticated(context, true);

            string pageMode;

            if (url != null)
            {
                pageMode = (string)context.Items["cmspagemode"];
                // Page edit or preview modes require CMS access. If the admin check redirects to
                // login, processing stops.
                if (!String.IsNullOrEmpty(pageMode) && !PostAuthenticateAdminRequest(isAuthenticated, request))
                    return;

                // Anonymous users of a protected page are sent to the public login with the
                // original URL. Signed-in users without view rights get a forbidden error.
                if (url.DenyAnonymous)
                {
                    if (isAuthenticated)
                    {
                        var cmsManager = new CmsManager();
                        var page = cmsManager.GetPage(url.PageID) as ICmsPage;
                        Telerik.Cms.Security.PagePermission pagePermission = new Telerik.Cms.Security.PagePermission(page, Telerik.Security.Permissions.CrudRights.View);
                        if (!pagePermission.CheckDemand())
                            throw new PageForbiddenHttpException(page);
                    }
                    else
                    {
                        RedirectToPublicLogin(request.OriginalRawUrl);
                        return;
                    }
                }
                if (!String.IsNullOrEmpty(url.Path))
                {
                    bool sitefinity404Request=false;
                    if (context.Items["Sitefinity.IsSf404Request"]!=null)
                    {
                       sitefinity404Request=true;
                       context.Items.Remove("Sitefinity.IsSf404Request");
                       request.OriginalPath+=UrlHelper.Sf404PostbackExtension;
                    }
                    this.NavigateToPage(pageMode, request, url,false, sitefinity404Request);
                    return;
                }
            }
            else
            {
                // Templates are only reachable by users with CMS access. They are rewritten to the
                // edit entry point or the preview entry point.
                if (context.Items["IsTemplate"] != null)
                {
                    if (((bool)context.Items["IsTemplate"]).Equals(true))
                    {
                        if (PostAuthenticateAdminRequest(isAuthenticated, request))
                            this.NavigateToTemplate((string)context.Items["cmspagemode"], request.QueryStirng, false);
                        return;
                    }
                }
                // rewrite path
                if (this.IsAdminRequest(request) && !this.PostAuthenticateAdminRequest(isAuthenticated, request))
                {
                    return;
                }
            }


            bool rewritePathAnyway=false;
            if (context.Items["Sitefinity.RewritePathAnyway"]!=null)
            {
                rewritePathAnyway=true;
                context.Items.Remove("Sitefinity.RewritePathAnyway");
            }

            // Paths inside the CMS root whose request changed are rewritten to the corrected URL.
            // Ajax web services are excluded from this rewrite.
            if (rewritePathAnyway || (request.IsPathChanged && !request.IsAjaxWebService && request.PathLower.StartsWith(UrlHelper.SitefinityRoot)))
                this.RewriteURL(request.ToString(), false);
        }

        /// <summary>
        /// Determines the request is designated for an administrative site. Called by PostAuthenticateRequest to handle Forms Authentication concepts.
        /// </summary>
        /// <remarks>Most request will be filtered out
        /// because the redirect will only occur if the user is not authenticated and should be prompted to login.</remarks>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        protected virtual bool IsAdminRequest(CmsHttpRequest request)
        {
            return request.PathLower.StartsWith(UrlHelper.LowerAdminPath) && (request.Extension.Length == 0 || request.ExtensionLower.Equals(".aspx") || request.ExtensionLower.Equals(".asmx"));
        }

        /// <summary>
        /// Performs security check and redirects if the the specified <paramref name="isAuthenticated"/> parameter.
        /// </summary>
        /// <param name="isAuthenticated">if set to <c>true</c> redirect to the login page if the current page requires user to be logged in and the user is not logged in.</param>
        /// <param name="request">The request.</param>
        protected bool PostAuthenticateAdminRequest(bool isAuthenticated, CmsHttpRequest request)
        {
            if (isAuthenticated)
            {
                Telerik.Cms.Security.GlobalPermission globalPermission = new Telerik.Cms.Security.GlobalPermission(Telerik.Cms.Security.GlobalRights.CmsAccess);
                if (globalPermission.CheckDemand())
                    return true;   

                // Signed-in users without global CMS access get 403 instead of a login redirect.
                throw new System.Web.HttpException(403, Messages.PageAccessDenied);
            }

            // Returns false after redirecting, and callers stop handling the request.
            this.RedirectToLogin();
            return false;
        }

        /// <summary>
        /// Determines whether is authenticated for the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="ensureRoleProvider">if set to <c>true</c> reReset the roleprincipal according to ticket DA.</param>
        /// <returns>
        /// 	<c>true</c> if is authenticated for the specified context; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsAuthenticated(HttpContext context,bool ensureRoleProvider)
        {
           RolePrincipal user = context.User as RolePrincipal;
           if (user != null && context.User.Identity.IsAuthenticated)
            {
                // With more than one role provider, the forms ticket user data names the provider
                // to use. The principal is rebuilt with that provider, keeping the existing role
                // cookie ticket.
                if (ensureRoleProvider && context.User.Identity is FormsIdentity && Roles.Providers.Count > 1)
                    ResetRolePrincipal(context, ((FormsIdentity)context.User.Identity).Ticket.UserData);
                return true;
            }
            return false;
        }

         /// <summary>
        /// Resets the role principal.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="ticketData">User data in the  identity ticket.</param>
        protected virtual void ResetRolePrincipal(HttpContext context, string ticketData)
        {
            if (!string.IsNullOrEmpty(ticketData))
            {
                RoleProvider roleProvider = Roles.Providers[ticketData];
                if (roleProvider != null)
                    context.User = new System.Web.Security.RolePrincipal(roleProvider.Name, context.User.Identity, ((RolePrincipal)context.User).ToEncryptedTicket());
            }
        }

        /// <summary>
        /// Redirects to HTTPS.
        /// </summary>
        private void RedirectToHttps()
        {
            HttpContext context = HttpContext.Current;
            context.Response.Redirect(context.Request.Url.AbsoluteUri.Replace("http://", "https://"), true);
        }

        /// <summary>
        /// Redirects to HTTP.
        /// </summary>
        private void RedirectToHttp()
        {
            HttpContext context = HttpContext.Current;
            context.Response.Redirect(context.Request.Url.AbsoluteUri.Replace("https://", "http://"), true);
        }

        /// <summary>
        /// Redirects to admin login Url.
        /// </summary>
        protected virtual void RedirectToLogin()
        {
            // ReturnUrl is added with '?' or '&' depending on whether the login URL already has a
            // query.
            string loginUrl = UrlHelper.LoginUrl + (UrlHelper.LoginUrl.IndexOf('?') < 0 ? "?" : "&") + "ReturnUrl=" + HttpContext.Current.Server.UrlEncode(HttpContext.Current.Request.RawUrl);

            HttpContext.Current.Response.Redirect(loginUrl, true);
        }
        /// <summary>
        /// Redirect to Public Website login Url.
        /// </summary>
        protected virtual void RedirectToPublicLogin()
        {
            this.RedirectToPublicLogin(HttpContext.Current.Request.RawUrl);
        }

        /// <summary>
        /// Redirect to Public Website login Url.
        /// </summary>
        protected virtual void RedirectToPublicLogin(string returnUrl)
        {
            string loginUrl = FormsAuthentication.LoginUrl + (FormsAuthentication.LoginUrl.IndexOf('?') < 0 ? "?" : "&") + "ReturnUrl=" + HttpContext.Current.Server.UrlEncode(returnUrl);

            HttpContext.Current.Response.Redirect(loginUrl, true);
        }

        /// <summary>
        /// Determines whether the specified request is eventual CMS page request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="isSitefinity404Request">Indicates whether the request is strated initially from Sf404 page.</param>        
        /// <returns>
        /// 	<c>true</c> if request is eventual CMS page request; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsEventualCmsPageRequest(CmsHttpRequest request, bool isSitefinity404Request)
        {
            // A request counts as a CMS page when any of these holds. All extensions are handled
            // except the excluded list. The request has no extension and extensionless URLs are
            // allowed. Or the extension is the page extension, ".aspx", or one of the configured
            // extensions.
            if ((UrlHelper.HandleAllExtensions && !this.KnownExtensionsExcludeList.Contains(request.ExtensionLower))||
                    (UrlHelper.AllowExtensionless && request.ExtensionLower.Length == 0) ||
                    (request.ExtensionLower.Equals(UrlHelper.PageExtension) ||
                    request.ExtensionLower.Equals(".aspx") ||
                    UrlHelper.Extensions.Contains(request.ExtensionLower)))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the CMS request.
        /// </summary>
        /// <returns></returns>
        protected virtual CmsRequest GetCmsRequest(HttpContext context)
        {
            return new CmsRequest(context.Request.RawUrl);
        }

        private void BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            CmsRequest request = this.GetCmsRequest(context);

            CmsHttpRequest.Current = request;
            DataConnection.InitWebRequest();
            context.Items["RadControlRandomNumber"] = 0;

            // Template requests are identified by their long extension and looked up by file name.
            // They skip URL resolution, and PostAuthenticateRequest later routes them to the edit
            // or preview entry point.
            if (UrlHelper.TemplateExtension.Equals(request.LongExtension, StringComparison.OrdinalIgnoreCase))
            {
                this.InitPageMode(context, context.Request.QueryString);

                if (!this.SetCurrentCulture(context, request))
                    return;

                CmsManager manager = new CmsManager();
                IPageTemplate template = manager.GetTemplate(request.FileNameWithoutExtension);
                if (template != null)
                {
                    context.Items["cmspageid"] = template.ID;
                    context.Items["IsTemplate"] = true;
                }
                return;

            }
            // A non-empty result from GetUrl replaces the request URL. RewritePathAnyway makes
            // sure the path is rewritten even when it is outside the CMS root.
            string url = this.GetUrl(context);
            if (!String.IsNullOrEmpty(url))
            {
                request.Initialize(url);
                //NOTE: This is a patch for the support of non-Sitefinity Urls.
                context.Items["Sitefinity.RewritePathAnyway"] = true;
            }

            // Requests for extensions the CMS does not handle, such as images or styles, leave the
            // module here, before any database or culture work.
            if (!this.IsEventualCmsPageRequest(request, false))
                return;

            bool sitefinity404Request=false;
            if (request.FileNameLower.Equals("sf404.aspx"))
            {
                // The Sf404 page receives the original address after a semicolon in its query, so
                // the second part holds the URL the visitor asked for. With no semicolon there is
                // nothing to recover and the request goes on as an ordinary page.
                string[] requestPartsArray = request.QueryStirng.ToString().Split(';');
                if (requestPartsArray.Length > 1)
                {
                    string requestedUrlString = requestPartsArray[1];
                    
                    // cut scheme and server name portion
                    int portIndex = requestedUrlString.IndexOf("://");
                    if (portIndex > 0)
                    {
                        requestedUrlString = requestedUrlString.Substring(portIndex + 3);
                    }
                    // Searching for '/' after removing the scheme finds the start of the path. An
                    // index of 0 means the string is already a path and is left unchanged.
                    portIndex = requestedUrlString.IndexOf('/');
                    if (portIndex > 0)
                    {
                        requestedUrlString = requestedUrlString.Substring(portIndex);
                    }
                    string requestedPath;
                    string requestedQuery;

                    portIndex = requestedUrlString.IndexOf('?');

                    if (portIndex == -1)
                    {
                        requestedPath = requestedUrlString;
                        requestedQuery = string.Empty;
                    }
                    else
                    {
                        requestedQuery = requestedUrlString.Substring(portIndex);
                        requestedPath = requestedUrlString.Substring(0, portIndex);
                    }
                    //if it ends with slash, redirect to it without the slash - default url like /cms
                    if (requestedPath.EndsWith("/"))
                    {
                        requestedUrlString = requestedPath.TrimEnd('/') + requestedQuery;
                        this.Redirect(requestedUrlString, true);
                        return;
                    }

                    request = new CmsRequest(requestedUrlString);

                    // check whether the Request Url Is Correct !!!
                    if (!this.IsEventualCmsPageRequest(request,true))
                    {
                        this.RewriteURL(request.ToString(), false);
                        return;
                    }
                    //correct "phantom" request
                    if (UrlHelper.PageExtension.Length > 0)
                    {
                        request.Initialize(request.Path + UrlHelper.PageExtension + request.QueryStirng.ToString());
                    }

                    //reset Current request
                    CmsHttpRequest.Current = request;
                    
                    // PostAuthenticateRequest reads and removes this flag, then adds the Sf404
                    // postback extension to OriginalPath so postbacks return through the same
                    // route.
                    context.Items["Sitefinity.IsSf404Request"] = true;

                    context.Items["Sitefinity.RewritePathAnyway"] = true;

                    sitefinity404Request=true;
                }
            }            

            string pageMode = this.InitPageMode(context, request.QueryStirng);

            // Ajax web service calls keep the current culture and skip page lookup.
            if (request.IsAjaxWebService)
                return;

            if (!this.SetCurrentCulture(context, request))
                return;

            

            if (!request.PathLower.StartsWith(UrlHelper.SitefinityRoot))
            {
                ICmsUrlContext urlContext = null;
                // connect to database and find the url. Set CurrentUrl.

                if (request.Path.Length == 0 || request.Path.Equals("/") || request.PathLower.Equals(UrlHelper.DefaultDocumentUrl, StringComparison.OrdinalIgnoreCase) || string.Equals(request.PathLower.TrimEnd('/'), UrlHelper.LowerApplicationPath.TrimEnd('/')))
                {
                    // URL mapping may resolve the root to another node. When it does, urlContext
                    // is set and the home page fallback below is skipped.
                    if (CmsUrlMappingManager.Enabled)
                    {
                        string rootPath = null;
                        if (CmsUrlMappingManager.TryGetRootPath(context, out rootPath))
                            urlContext = CmsSiteMap.Provider.GetUrlContext(rootPath, true, true);
                    }
                    // In case of URL Mapping the resolved node will be the home node and we should not rewrite to the main Sitefinity file
                    if (urlContext == null && UrlHelper.HomePage.IsValid && !UrlHelper.HomePage.UrlResolved.Equals(UrlHelper.DefaultDocumentUrl, StringComparison.OrdinalIgnoreCase) && !UrlHelper.HomePage.UrlResolved.Equals(request.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        //This is a default url which does not exist. We need to perform redirect to find out the actual home URL
                        if (ConfigHelper.Handler.RedirectToHomePage)
                    {
                            Redirect(UrlHelper.ResolveUrl(UrlHelper.HomePage.UrlResolved + request.QueryStirng), true);
                            return;
                        }

                        //If not redirect the under the hood the current url will be this for the default url
                        // <hostname>/<defaultDocument>.<pageExtension><rootShortcut>
                        request.Initialize(UrlHelper.HomePage.UrlResolved, true);
                    }
                }
                else // Corrects the request for the main Sitefinity file.
                {
                   // When no page extension is set, a postback through Sf404 still carries the
                   // Sf404 postback extension. It is cut off here so the lookup uses the bare
                   // path. For example, if the path is "/about" plus that extension, only "/about"
                   // is kept.
                   if (string.IsNullOrEmpty(UrlHelper.PageExtension)
                        && request.LongExtensionLower.Equals(UrlHelper.Sf404PostbackExtension))
                   {
                        request.Initialize(request.Path.Substring(0, request.Path.Length - request.LongExtension.Length) + request.QueryStirng.ToString());
                   }
                }

                // First try to find the url by the current Path.
			if (urlContext == null)
			{
				// - or (when AllowExtensionless is true) try to resolve
				if (request.Extension.Length == 0)
				{
					// A bare request for the admin root without a trailing slash goes to its
					// default document through a temporary redirect.
					if (request.PathLower.Equals(UrlHelper.SitefinityRoot.TrimEnd('/')))
					{
						Redirect(request.Path + "/" + ConfigHelper.Handler.DefaultDocument, false);
						return;
					}

					if (UrlHelper.AllowExtensionless)
					{
						// Extensionless addresses are stored with the page extension, so "/about/"
						// is looked up as "/about" plus PageExtension in lower case. The request
						// is rewritten only when a page is found.
						string path = request.Path.TrimEnd('/') + UrlHelper.PageExtension;
						urlContext = UrlHelper.GetUrl(path.ToLower());
						if (urlContext != null)
							request.Initialize(path + request.QueryStirng);
					}
				}
				else
				{
					urlContext = UrlHelper.GetUrl(request.PathLower);
				}
			}


                if (urlContext != null)
                {
                    // In preview and edit modes, redirect pages are shown as they are instead of
                    // being followed.
                    if (!String.IsNullOrEmpty(urlContext.Redirect) && pageMode != "preview" && pageMode != "edit")
                    {
                        // If the current path already equals the redirect target, the method
                        // returns without redirecting, so a page that redirects to itself does not
                        // loop.
                        if (!request.Path.Equals(UrlPath.ResolveUrl(urlContext.Redirect), StringComparison.OrdinalIgnoreCase))
                        {
                            // Group targets are used as stored. Other targets get a language
                            // prefix, except when localization is off.
                            string redirectUrl = urlContext.PageType == CmsPageType.Group ? urlContext.Redirect :
                                (LocalizationManager.PersistenceMode == PersistenceMode.None ? urlContext.Redirect : UrlHelper.ResolveLanguageUrl(urlContext.Redirect));

                            request.Initialize(redirectUrl, true);
                            if (urlContext is CmsAdditionalUrlContext)
                                request.QueryStirng.Add(((CmsAdditionalUrlContext)urlContext).QueryString, true);

                            this.Redirect(request.ToString(), urlContext.Permanent);
                        }

                        return;

                    }

                    // Switching between HTTP and HTTPS is skipped in preview and edit modes, so
                    // editors stay on the connection they are using.
                    if (pageMode == null)
                        this.ProcessSslRedirect(context, urlContext);

                    // URL rewrite services run only when the request path is longer than the
                    // matched page path. The extra segment after PathIndex is handed to each
                    // service, and a service returns data when it recognises that segment.
                    if (!(urlContext is CmsAdditionalUrlContext) && urlContext.UrlServices.Length > 0 && request.Path.Length > urlContext.Path.Length)
                    {
                        CachedUrlRewriteServiceContext contextCached = urlContext as CachedUrlRewriteServiceContext;
                        if (contextCached == null)
                            contextCached = new CachedUrlRewriteServiceContext(urlContext);

                        List<string> rewriteKeys = null;
                        IUrlRewriteData urlData = null;
                        IUrlRewriterService service;

                        foreach (Type serviceType in urlContext.UrlServices)
                        {
                            service = UrlRewriterService.GetService(serviceType);
                            urlData = service.GetUrlData(request.Path.Substring(contextCached.PathIndex));
                            if (urlData != null)
                            {
                                context.Items[urlData.Key] = urlData;
                                if (rewriteKeys == null)
                                    rewriteKeys = new List<string>();
                                rewriteKeys.Add(urlData.Key);
                                UrlHelper.FireExternalEvent(this, "ContentViewing", urlData.ProviderName, urlData);
                            }
                        }

                        // If no service recognised the extra segment, the method returns without
                        // setting a current page. The request then goes on as unmapped, so an
                        // unknown trailing segment does not show the parent page.
                        if (rewriteKeys != null)
                        {
                            CmsUrlContext.UrlRewriteDataKeys = rewriteKeys.ToArray();
                            // Only site map nodes are cached with their rewrite data under the
                            // lower-case path, so later requests for that path reach the cached
                            // context directly.
                            if (urlContext is CmsSiteMapNode)
                            {
                                UrlHelper.CacheUrlRewriteServiceItem(request.PathLower, contextCached);

                                //rewrite the context with the new cached one
                                urlContext = contextCached;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    if (urlContext != null)
                    {
                        CmsUrlContext.Current = urlContext;
                        context.Items["cmspageid"] = urlContext.PageID;
                        // The trial notice is checked only after a page has been resolved.
                        this.CheckLicense(context);
                        return;
                    }
                }
                else if (sitefinity404Request)
                {
                    // A not-found address that came from Sf404 is first rewritten back to the
                    // original raw URL, so the 404 is reported for that address and not for the
                    // Sf404 page.
                    if (context.Items["Sitefinity.RewritePathAnyway"]!=null)
                    {
                        if (true.Equals((bool)context.Items["Sitefinity.RewritePathAnyway"]))
                        {
                           context.Items.Remove("Sitefinity.RewritePathAnyway");
                           this.RewriteURL(request.OriginalRawUrl,false);
                        }
                    }
                    throw new HttpException(404,Messages.PageNotExistException);
                }
            }
        }
        
        protected internal bool SetCurrentCulture(HttpContext context, CmsHttpRequest request)
        {
            if (LocalizationManager.PersistenceMode != PersistenceMode.None)
            {
                CultureInfo culture = null;

                // UnresolveLanguageUrl returns the path without a language prefix and gives back
                // the culture found in that prefix, or null if there is none.
                string newPath = UrlHelper.UnresolveLanguageUrl(request.Path, request, out culture);

                if (culture == null)
                {
                    // Browser languages are tried in two passes. First full names such as "en-US"
                    // are tried, with quality suffixes like ";q=0.8" removed. Then neutral names
                    // such as "en", taken from the part before '-'. If neither finds a configured
                    // culture, the default culture is used.
                    if (LocalizationManager.AutoSetClientLanguage && context.Request.UserLanguages != null)
                    {
                        // process cultures like en-US
                        for (int i = 0; i < context.Request.UserLanguages.Length; i++)
                        {
                            string lang = context.Request.UserLanguages[i];
                            int index = lang.IndexOf(';');
                            if (index > -1)
                                lang = lang.Substring(0, index);
                            culture = GetPreferredCulture(lang);
                            if (culture != null)
                                break;
                        }

                        if (culture == null)
                        {
                            // process cultures like en
                            for (int i = 0; i < context.Request.UserLanguages.Length; i++)
                            {
                                string lang = context.Request.UserLanguages[i];
                                int index = lang.IndexOf('-');
                                if (index > -1)
                                {
                                    lang = lang.Substring(0, index);
                                    culture = GetPreferredCulture(lang);
                                    if (culture != null)
                                        break;
                                }
                            }

                            if (culture == null)
                                culture = LocalizationManager.DefaultCulture;
                        }

                        // POST requests and cookie or view-state persistence set the culture in
                        // place. A redirect would lose the POST body, and those modes do not keep
                        // the language in the URL. Every other GET is redirected to a URL with the
                        // language prefix.
                        if (context.Request.HttpMethod == "POST" ||
                            LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.ViewStateAndApplicationCookie ||
                            LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.ViewState ||
                            LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.ApplicationCookie)
                        {
                            SetCurrentCulture(culture);
                        }
                        else
                        {
                            string culturePath = UrlHelper.ResolveLanguageUrl(request, culture);
                            Redirect(culturePath, true);
                            return false;
                        }
                    }
                    else
                        SetCurrentCulture(LocalizationManager.DefaultCulture);
                }
                else
                {

                    SetCurrentCulture(culture);

                    // Corrects the request for the main Sitefinity file.
                    // In this case the url contains but ignored culture name in the beginning.
                    // This is the default URL scheme when Url Localization is used
                    // He need to remove culture name and rewrite the path
                    if (this.IsLocalizationRewriteRequired())
                    {
                        if (!request.Path.Equals(newPath, StringComparison.OrdinalIgnoreCase))
                            request.Initialize(newPath, true);
                        
                        //We need to preserve the original request as it is or it could be the admin request
                        if (!File.Exists(context.Request.PhysicalPath))
                        {
                            context.Items["Sitefinity.RewritePathAnyway"] = true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Processes the redirect if the request must be handled over HTTP or HTTPS
        /// </summary>
        /// <param name="url"></param>
        /// <param name="context"></param>
        protected virtual void ProcessSslRedirect(HttpContext context, ICmsUrlContext url)
        {
            if (UrlHelper.SslRedirection != SslRedirection.None)
            {
                if (url.RequireSSL && !context.Request.IsSecureConnection)
                {
                    this.RedirectToHttps();
                    return;
                }

                if (UrlHelper.SslRedirection == SslRedirection.Both && !url.RequireSSL && context.Request.IsSecureConnection)
                {
                    this.RedirectToHttp();
                    return;
                }
            }
        }

        protected virtual void SetCurrentCulture(CultureInfo culture)
        {
            HttpContext.Current.Items["cmscurrcult"] = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // CurrentCulture cannot be set to a neutral culture such as "en", so only the UI
            // culture changes for neutral cultures.
            if (!culture.IsNeutralCulture)
                Thread.CurrentThread.CurrentCulture = culture;
        }

        private string InitPageMode(HttpContext context, NameValueCollection query)
        {
            string pageMode = query["cmspagemode"];
            if (pageMode != null)
                context.Items["cmspagemode"] = pageMode;
            return pageMode;
        }

        private bool IsLocalizationRewriteRequired()
        {
            return LocalizationManager.PersistenceMode != PersistenceMode.ApplicationCookie &&
                LocalizationManager.PersistenceMode != PersistenceMode.ViewState &&
                LocalizationManager.PersistenceMode != PersistenceMode.ViewStateAndApplicationCookie;
        }

        private CultureInfo GetPreferredCulture(string lang)
        {
            CultureInfo culture = null;
            if (LocalizationManager.Cultures.TryGetValue(lang.ToLower(), out culture))
                return culture;
            return null;
        }

        private void CheckLicense(HttpContext context)
        {
            if (!CmsManager.IsLicensed)
            {
                // Next(50) returns 0 to 49, so about one page view in fifty shows the trial notice
                // in place of the page.
                Random numberGenerator = new Random(DateTime.Now.Millisecond);
                int random = numberGenerator.Next(50);
                if (random == 5)
                {
                    application.Response.Write(String.Format(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html>
<head>
<title>You are running a trial version of Sitefinity</title>
<script type=""text/javascript"">
<!--
function reloadPage(){{
    window.location = window.location;
}}
//-->
</script>
</head>
<body style=""font-family:Arial;font-size:14px;color:#666;"">
<div style=""position:absolute;top:50%;left:50%;width:680px;height:50px;margin-left:-340px;margin-top:-25px;text-align:center"">
	<h1 style=""font-size:30px;color:#999;font-weight:normal;margin-bottom:0;padding-bottom:0"">You are running a trial version of <a style=""color:#999;border-bottom:1px dotted #ccc;text-decoration:none"" href=""http://www.cms-product.example"" title=""Sitefnity CMS"">{0}</a>.</h1>
	<p>To proceed with your evaluation, press <a href=""javascript:reloadPage();"">Continue</a> or refresh the page.</p>
</div>
</body>
</html>", CmsHelper.ProductShortVersion));

                    application.CompleteRequest();
                }
            }
        }

        /// <summary>
        /// Redirects the specified URL with optional 301 status.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="permanent">if set to <c>true</c> sets permanent (301) redirect flag.</param>
        protected void Redirect(string url, bool permanent)
        {
            HttpResponse resp = HttpContext.Current.Response;
            // A permanent redirect sets the status and Location by hand. Response.Redirect would
            // send a temporary redirect.
            if (permanent)
            {
                resp.Status = "301 Moved Permanently";
                resp.AddHeader("Location", UrlPath.ResolveUrl(url));
            }
            else
            {
                resp.Redirect(UrlPath.ResolveUrl(url));
            }

            // Ends the response so no later module or handler writes to it.
            resp.End();
        }

        /// <summary>
        /// Navigates to the public or preview page.
        /// </summary>
        /// <param name="pageMode">The page mode.</param>
        /// <param name="request">The request.</param>
        /// <param name="urlContext">The URL context.</param>
        /// <param name="rebaseClientPath">if set to <c>true</c> [rebase client path].</param>
        /// <param name="ensureRewriteQueryString">if set to <c>true</c> sets querystring when it is empty. That prevents second roundtrip (in the type string for the rewritten url is missing empty querystring). Set it to <c>true</c> only for thepage urls not for the admin ones</param>
        protected virtual void NavigateToPage(string pageMode, CmsRequest request, ICmsUrlContext urlContext, bool rebaseClientPath,bool ensureRewriteQueryString)
        {
            if (urlContext is CmsAdditionalUrlContext)
                request.QueryStirng.Add(((CmsAdditionalUrlContext)urlContext).QueryString, true);

            string queryString = request.QueryStirng.ToString();
            // An empty query becomes "?" for rewrites that need a query. Without it, the rewrite
            // can send the client a second round trip to the same location.
            if (ensureRewriteQueryString && string.IsNullOrEmpty(queryString))
            {
                queryString = "?"; //If the queryString is epmty the rewirte redirects to the same location e.g. domain.com/default.aspx?
            }
            else if (request.IsCallback)
            {
                queryString = request.WebMethodString + queryString;
            }

            this.RewriteURL(this.GetEntryPoint(pageMode) + queryString, rebaseClientPath);
        }

        /// <summary>
        /// Navigates to the preview and edit templates.
        /// </summary>
        /// <param name="pageMode">The page mode.</param>
        /// <param name="query">The query.</param>
        /// <param name="rebaseClientPath">if set to <c>true</c> [rebase client path].</param>
        protected virtual void NavigateToTemplate(string pageMode, HttpUrlQuery query, bool rebaseClientPath)
        {
            this.RewriteURL((pageMode == "edit" ? UrlHelper.EditEntryPoint : UrlHelper.PreviewEntryPoint) + query, rebaseClientPath);
        }

        /// <summary>
        /// Rewrites the target URL.
        /// </summary>
        /// <param name="newURL">The new URL.</param>
        /// <param name="rebaseClientPath">if set to <c>true</c> [rebase client path].</param>
        protected internal virtual void RewriteURL(string newURL, bool rebaseClientPath)
        {
            HttpContext context = HttpContext.Current;
            // Records that the path was rewritten, for later stages to check.
            context.Items["Sitefinity.UrlChahged"] = true;
            context.RewritePath(newURL, rebaseClientPath);
        }

        protected virtual string GetEntryPoint(string pageMode)
        {
            switch (pageMode)
            {
                case "preview":
                    return UrlHelper.PreviewEntryPoint;
                case "edit":
                    return UrlHelper.EditEntryPoint;
                default:
                    return UrlHelper.PublicEntryPoint;
            }
        }

        protected virtual String GetUrl(HttpContext context)
        {
            // The base module does no custom mapping. Subclasses return a replacement URL or an
            // empty string.
            return String.Empty;
        }

      
        #region Protected Methods


        /// <summary>
        /// Gets a list that contains the known extensions that will not be allowed for processing in the CMS request 
        /// cycle.<br/>
        /// This extensions will not be processed if UrlHelper.HandleAllExtensions  is enabled.
        /// </summary>
        /// <returns></returns>        
        protected virtual IList<string> GreateKnownExtensionsExcludeList()
        {
            return new List<string>(new string[] 
            {
                ".css",
                ".jpg",
                ".png",
                ".gif",
                ".jpeg",
                ".ashx",
                ".soap",
                ".asmx",
                ".svc",                
                ".msgx",
                ".axd",
                ".jsl",
                ".java",
                ".vjsproj",
                ".asbx",
                ".tmb",
                ".sflb",
                ".template",
                ".rss"
            });
        }

        #endregion
    }

    /// <summary>
    /// HTTP module implements the AdvancedUrlRewriter
    /// </summary>
    public class CmsHttpModuleUrlRewrite : CmsHttpModule
    {
        protected override String GetUrl(HttpContext context)
        {
            string rawUrl = context.Request.RawUrl;
            var rule = AdvancedUrlRewriter.Rewriter.FindMatch(rawUrl);
            if (rule != null)
            {
                // Rewrite rules return the new URL for processing. Redirect rules end the response
                // through Redirect, with 301 for permanent ones.
                rawUrl = rule.Execute(rawUrl);
                if (rule.Mode == AdvancedUrlRewriter.RewriteMode.Rewrite)
                    return rawUrl;
                else
                    this.Redirect(rawUrl, rule.Mode == AdvancedUrlRewriter.RewriteMode.PermanentRedirect);
            }
            return string.Empty;
        }

    }
}
