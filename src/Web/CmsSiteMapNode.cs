/*
 * Builds a site map node from a CMS page. At construction it fixes the node's address, redirect,
 * access flags and page type. When the provider has localization enabled, the title and status are
 * answered per request culture instead. Localized values are added through SetLocalizedData and
 * looked up by the current UI culture's LCID, with parent cultures tried when fallback is on and
 * the outcome remembered. The node reads children, localization flags, extension handling and the
 * page manager from its provider on each use. Its access check combines published status, the base
 * role check and, when URL mapping is enabled, a walk up the node's mapping info chain.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Telerik.Cms;
using System.Globalization;
using Telerik.Localization;

namespace Telerik.Cms.Web
{
    public class CmsSiteMapNode : SiteMapNode, ICmsUrlContext
    {
        public CmsSiteMapNode(CmsSiteMapProvider provider, ICmsPage page, CmsSiteMapNode parentNode, string path) :
            base(provider, page.ID.ToString())
        {
            // External URL pages use the external address as both the node address and the
            // redirect target, and the redirect is permanent.
            if (page.PageType == CmsPageType.ExternalUrl)
            {
                this.Url = this.redirect = page.ExternalUrl;
                this.permanent = true;
            }
            else if (page.PageType == CmsPageType.Group)
            {
                // A Group page takes its address and redirect from the first page in page.Pages. An
                // empty collection throws here.
                Url = redirect = ((ICmsPage)page.Pages[0]).DefaultUrl.Url;
            }
            else
            {
                // Content pages keep their default URL and get no redirect, so Redirect stays null
                // unless SetRedirect is called later.
                Url = page.DefaultUrl.Url;
            }
            // The stored base Url is lowercased directly, so external addresses are lowered as
            // well as CMS paths.
            if (provider.LowercaseUrls)
            {
                base.Url = base.Url.ToLower();
            }

            // With localization on, the status field is left at its default, because Status then
            // reads the per-culture data instead.
            if (!this.isLocalizationEnabled)
            {
                this.status = page.Status;
            }

            base.Title = page.MenuName;
            this.parent = parentNode;
            this.requireCaching = page.RequireCaching;
            this.requireSSL = page.RequireSSL;
            this.navigable = page.Navigable;
            // A parent's flag already includes its own ancestors, so one anonymous-denied page
            // restricts its whole branch; this relies on parents being built before their
            // children.
            this.denyAnonymous = page.DenyAnonymous || (parentNode != null && parentNode.DenyAnonymous);
            this.pageType = page.PageType;
            this.path = path;
        }

        /// <summary>
        /// Keyed by LCID, with the invariant LCID holding the default culture's data. A null value
        /// records a lookup that already failed.
        /// </summary>
        private IDictionary<int, LocalizedData> localizedData;

        private Guid pageId;

        private string path;
        private string redirect;
        private bool requireCaching;
        private bool requireSSL;
        private bool denyAnonymous;
        private bool navigable;
        private CmsPageType pageType;
        private CmsSiteMapNode parent;
        private PageStatus status;

        private UrlMappingInfo mappingInfo;
        private bool permanent = true;
        private Type[] urlSrvs = new Type[0];

        public override string Title
        {
            get
            {
                // Without localized data for the culture, the menu name captured at construction
                // is used.
                if (this.isLocalizationEnabled)
                {
                    LocalizedData ld = this.GetCurrentCultureData();
                    if (ld != null)
                    {
                        return ld.Title;
                    }
                }

                return base.Title;
            }

            set
            {
                base.Title = value;
            }
        }

        public override string Url
        {
            get
            {
                // External addresses are returned as stored; every other address goes through
                // UrlHelper.ResolveUrl on each read.
                if (this.PageType == CmsPageType.ExternalUrl)
                {
                    return base.Url;
                }

                return UrlHelper.ResolveUrl(base.Url);
            }
            set
            {
                base.Url = value;
            }
        }

        public PageStatus Status
        {
            get
            {
                if (this.isLocalizationEnabled)
                {
                    LocalizedData ld = this.GetCurrentCultureData();
                    if (ld != null)
                    {
                        //returns published for links and containers
                        return PageType == CmsPageType.ContentPage ?
                            ld.Status : PageStatus.Published;
                    }
                    // A page with no data in the current culture reports New, which makes
                    // IsAccessibleToUser false and hides it for that culture.
                    return PageStatus.New;
                }

                return this.status;
            }

            internal set
            {
                this.status = value;
            }
        }

        // Mono's SiteMapNode keeps the first list it gets; the provider filters per request.
        public override SiteMapNodeCollection ChildNodes
        {
            get { return this.Provider.GetChildNodes(this); }
        }

        public override bool IsAccessibleToUser(HttpContext context)
        {
            // The status test runs first and short-circuits, so unpublished pages skip the role
            // and mapping checks.
            return Status == PageStatus.Published &&
                base.IsAccessibleToUser(context) &&
                IsAccessible(context);
        }

        [Obsolete("Use GetCmsPage() method instead")]
        public ICmsPage CmsPage
        {
            get
            {
                return this.GetCmsPage();
            }
        }

        public ICmsPage GetCmsPage()
        {
            CmsSiteMapProvider provider = this.Provider as CmsSiteMapProvider;
            // The page is fetched again from the provider's manager on each call, using the ID
            // parsed from the key.
            return provider.manager.GetCmsPage(this.PageID);
        }

        public Guid PageID
        {
            get
            {
                // The key was set from page.ID.ToString() in the constructor, so it parses back to
                // the same Guid.
                return new Guid(this.Key);
            }
        }
        public string Path
        {
            get
            {
                // The stored path is rewritten by the mapping manager only when mapping is enabled
                // and a request is in progress.
                if (CmsUrlMappingManager.Enabled)
                {
                    HttpContext context = HttpContext.Current;
                    if (context != null)
                    {
                        return CmsUrlMappingManager.ResolvePath(path, context);
                    }
                }

                return this.path;
            }
        }

        public Type[] UrlServices
        {
            get
            {
                return this.urlSrvs;
            }
            internal set
            {
                this.urlSrvs = value;
            }
        }

        public string Redirect
        {
            get
            {
                return this.redirect;
            }
        }
        public bool Permanent
        {
            get
            {
                return this.permanent;
            }
        }
        public bool RequireCaching
        {
            get
            {
                return this.requireCaching;
            }
        }
        public bool RequireSSL
        {
            get
            {
                return this.requireSSL;
            }
        }
        public bool DenyAnonymous
        {
            get
            {
                return this.denyAnonymous;
            }
        }
        public bool Navigable
        {
            get
            {
                return this.navigable;
            }
        }
        public CmsPageType PageType
        {
            get
            {
                return this.pageType;
            }
        }

        public ICmsUrlContext Parent
        {
            get { return this.parent; }
        }

        internal void SetRedirect(string redirectUrl)
        {
            // Redirects set without a flag are permanent.
            this.SetRedirect(redirectUrl, true);
        }

        internal void SetRedirect(string redirectUrl, bool permanent)
        {
            this.redirect = redirectUrl;
            this.permanent = permanent;
        }

        public SiteMapNode GetSiteMapNode()
        {
            return this;
        }

        public string GetPathWithoutExtension()
        {
            // The extension is removed from the resolved Path, not from the raw stored path.
            return (this.Provider as CmsSiteMapProvider).RemoveExtension(this.Path);
        }

        public UrlMappingInfo GetMappingInfo()
        {
            return this.mappingInfo;
        }

        internal bool IsAccessible(HttpContext context)
        {
            // Mapping restricts access only when it is enabled and the node has mapping info;
            // otherwise this check passes.
            return !CmsUrlMappingManager.Enabled || this.mappingInfo == null || IsAccessible(context, this.mappingInfo);
        }

        private bool IsAccessible(HttpContext context, UrlMappingInfo mappingInfo)
        {
            // Passes if the request matches this mapping, or if the mapping is shared and either
            // has no parent or its parent passes the same test. For example, a shared mapping
            // whose parent matches is accessible, and an unshared one that does not match is not.
            return CmsUrlMappingManager.CheckContextMapping(context, mappingInfo) ||
                (mappingInfo.Shared && (mappingInfo.Parent == null || this.IsAccessible(context, mappingInfo.Parent)));
        }

        internal void SetMappingInfo(UrlMappingInfo mappingInfo)
        {
            this.mappingInfo = mappingInfo;
        }

        internal bool isLocalizationEnabled
        {
            get { return (this.Provider as CmsSiteMapProvider).isLocalizationEnabled; }
        }

        internal bool useCultureFallback
        {
            get { return (this.Provider as CmsSiteMapProvider).UseCultureFallback; }
        }

        internal void SetLocalizedData(ICmsPage page)
        {
            if (this.localizedData == null)
            {
                this.localizedData = new Dictionary<int, LocalizedData>();
            }

            // A later page with the same LangID replaces the earlier entry.
            this.localizedData[page.LangID] = new LocalizedData(page.MenuName, page.Status);
        }

        private LocalizedData GetCurrentCultureData()
        {
            if (this.localizedData == null)
            {
                return null;
            }

            // Lookups can add cache entries to the dictionary, so reads take the lock too.
            lock (this.localizedData)
            {
                // The default culture's data is stored under the invariant LCID, so it is looked
                // up under that key.
                CultureInfo keyCulture =
                    LocalizationManager.IsDefaultCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentUICulture;

                LocalizedData data;
                // A cached null entry also succeeds here and returns null without walking the
                // fallback chain again.
                if (localizedData.TryGetValue(keyCulture.LCID, out data))
                {
                    return data;
                }

                // Fallback is tried only for specific cultures, since neutral and invariant
                // cultures have nothing narrower to fall back from.
                if (this.useCultureFallback &&
                    !keyCulture.IsNeutralCulture &&
                    !keyCulture.Equals(CultureInfo.InvariantCulture))
                {
                    // The body runs at least once. For fr-CA it tries fr, then reaches the
                    // invariant parent and stops, so that chain gets one extra lookup.
                    CultureInfo fallback = keyCulture.Parent;

                    do
                    {
                        // A parent equal to the default culture is looked up under the invariant
                        // LCID, matching how default data is keyed.
                        int fallback_lcid =
                            LocalizationManager.DefaultCulture.Equals(fallback) ? CultureInfo.InvariantCulture.LCID : fallback.LCID;

                        if (this.localizedData.TryGetValue(fallback_lcid, out data))
                        {
                            // The match is cached under the requested LCID, so the next lookup for
                            // this culture succeeds directly.
                            this.localizedData.Add(keyCulture.LCID, data);
                            return data;
                        }

                        fallback = fallback.Parent;
                    } while (!fallback.IsNeutralCulture && !fallback.Equals(CultureInfo.InvariantCulture));

                    //add null reference so we don't always look for data
                    this.localizedData.Add(keyCulture.LCID, null);
                }

                return null;
            }
        }


        /// <summary>
        /// Holds the title and status for one language; both are fixed when it is created.
        /// </summary>
        private class LocalizedData
        {
            public LocalizedData(string title, PageStatus status)
            {
                this.title = title;
                this.status = status;
            }

            string title;
            public string Title
            {
                get { return this.title; }
            }

            private PageStatus status;
            public PageStatus Status
            {
                get { return this.status; }
            }
        }
    }

}
