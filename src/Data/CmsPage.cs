/*
 * Each page object is built over two detached copies of stored rows: the page row (p) and one
 * language row (l). Property setters change only those copies until the provider's SavePage writes
 * them back. Published content, staged content, header controls, URLs and language versions are
 * each loaded from the provider on first read and then cached. Publishing, history, workflow and
 * deletion go straight to the provider. CmsPage adds tree position, flags, URLs and language
 * versions, while PageTemplate and RootPage add only the pages that belong to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Telerik.Caching;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;
using Telerik.Workflow;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// What pages, templates and the root share: stored fields, one language version, published and
	/// staged content and header controls. Field changes are stored by the provider's SavePage.
	/// </summary>
	public abstract class PageBase : SecuredBase, IPage
	{
		/// <summary>
		/// Every load, write and event for the page goes through this provider.
		/// </summary>
		internal DefaultCmsProvider provider;
		/// <summary>
		/// p holds the Pages row and l the Languages row of the version read; both are copies, so
		/// changes reach the store only through SavePage.
		/// </summary>
		internal Fields p, l;
		/// <summary>
		/// lang is the language version read, saveLang the one SavePage writes.
		/// </summary>
		internal int lang, saveLang;
		/// <summary>
		/// isNew makes LoadVersion build fresh fields instead of searching the store; textChanged
		/// lets SaveLanguage add a missing language version; contentChanged makes SavePage write
		/// the live and staged versions; recursive is used when a copy is first saved.
		/// </summary>
		internal bool isNew, recursive, textChanged, contentChanged;
		/// <summary>
		/// Id of the page this one was copied from; on first save SavePage copies the stored rows
		/// from it, then clears it.
		/// </summary>
		internal Guid copyOf;
		/// <summary>
		/// Cached contents, null until first read; Publish and SaveLanguage reset them to null so
		/// the next read reloads them.
		/// </summary>
		internal StagedPage live, staged;
		internal List<IHeaderControl> headers;
		/// <summary>
		/// Cache of LanguageVersions, dropped by SaveLanguage after a language row is written.
		/// </summary>
		internal IDictionary<int, IPageContent> languages;

		internal void Init(DefaultCmsProvider provider, Fields p, Fields l, int saveLang)
		{
			this.provider = provider;
			this.p = p;
			this.l = l;
			// lang comes from the language row actually found, which can differ from the requested
			// saveLang when the provider falls back to another version.
			this.lang = l.Get<int>("LangID");
			this.saveLang = saveLang;
			this.rights = PageRights.Instance;
			this.securityManager = provider.SecurityManager;
		}

		public override Guid ID
		{
			get { return this.p.ID; }
		}

		public int LangID
		{
			get { return this.lang; }
		}

		public CmsProvider CmsProvider
		{
			get { return this.provider; }
		}

		public string Name
		{
			get { return this.p.Str("Name"); }
			set { this.p["Name"] = value; }
		}

		public virtual PageStatus Status
		{
			get { return (PageStatus)Enum.Parse(typeof(PageStatus), this.l.Str("Status")); }
			set { this.l["Status"] = value.ToString(); }
		}

		public DateTime DateCreated
		{
			get { return this.p.Get<DateTime>("DateCreated"); }
		}

		public DateTime DateModified
		{
			get { return this.l.Get<DateTime>("DateModified"); }
		}

		public string LastModifier
		{
			get { return this.l.Str("LastModifier"); }
		}

		public virtual IStagedPage Staged
		{
			// When nothing is stored, or the page is new, LoadVersion returns unsaved fields with
			// a new id.
			get { return this.staged ?? (this.staged = this.provider.LoadVersion(this, DefaultCmsProvider.StagedKind)); }
		}

		internal StagedPage Live
		{
			get { return this.live ?? (this.live = this.provider.LoadVersion(this, DefaultCmsProvider.LiveKind)); }
		}

		/// <summary>
		/// Theme, MasterPage and Template read the published content; setting one sets the staged
		/// copy too.
		/// </summary>
		public string Theme
		{
			get { return this.Live.Theme; }
			set { this.SetContent("Theme", value ?? string.Empty); }
		}

		public string MasterPage
		{
			get { return this.Live.MasterPage; }
			set { this.SetContent("MasterPage", value ?? string.Empty); }
		}

		public IPageTemplate Template
		{
			get { return this.Live.Template; }
			set { this.SetContent("TemplateID", value == null ? Guid.Empty : value.ID); }
		}

		public int Version
		{
			get { return this.Live.Version; }
			set { this.SetContent("Version", value); }
		}

		public IList<ICmsWebControl> Controls
		{
			get { return this.Live.Controls; }
		}

		private void SetContent(string name, object value)
		{
			// Both in-memory copies are changed, and the flag makes SavePage write them. Staged is
			// null only for RootPage.
			this.Live.v[name] = value;
			if (this.Staged != null)
				((StagedPage)this.Staged).v[name] = value;
			this.contentChanged = true;
		}

		public IStagedPage GetVersion(int version)
		{
			return this.provider.GetVersion(this, version);
		}

		public IList<IStagedPage> GetAllHistory()
		{
			int totalRows;
			// A maxRows of -1 returns every history version, because GetHistory treats values of 0
			// or less as no limit.
			return this.provider.GetHistory(this, 0, -1, out totalRows);
		}

		public IList<IStagedPage> GetHistory(int from, int maxRows, out int totalRows)
		{
			return this.provider.GetHistory(this, from, maxRows, out totalRows);
		}

		public IList HeaderControls
		{
			// Once this list has been read, SavePage replaces every stored header row of this
			// language with its entries, numbered by position.
			get { return this.headers ?? (this.headers = this.provider.LoadHeaders(this)); }
		}

		/// <summary>
		/// Keeps the tag name and attributes of an HtmlControl.
		/// </summary>
		public IHeaderControl AddHeaderControl(Control control)
		{
			// A control that is not an HtmlControl throws InvalidCastException here.
			HeaderControl header = new HeaderControl((HtmlControl)control);
			this.HeaderControls.Add(header);
			return header;
		}

		public void DeleteAllHeaderControls()
		{
			this.HeaderControls.Clear();
		}

		public bool ContainsUrlSrvc
		{
			// Services is the ";"-joined type list that Publish writes; an empty string means no
			// rewriting control.
			get { return this.p.Str("Services").Length > 0; }
		}

		/// <summary>
		/// The types of the published controls that rewrite URLs below the page.
		/// </summary>
		public Type[] GetRewriterServices()
		{
			List<Type> types = new List<Type>();
			// Empty entries are skipped, and names FindType cannot resolve are dropped, so "A;;B"
			// yields at most two types.
			foreach (string name in this.p.Str("Services").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Type type = CmsWebControl.FindType(name);
				if (type != null)
					types.Add(type);
			}
			return types.ToArray();
		}

		public override bool Equals(object obj)
		{
			PageBase other = obj as PageBase;
			// Two language versions of one page are not equal. The hash uses the ID only, which
			// stays consistent because equal objects share it.
			return other != null && other.ID == this.ID && other.lang == this.lang;
		}

		public override int GetHashCode()
		{
			return this.ID.GetHashCode();
		}
	}

	/// <summary>
	/// A site page, read in one of its language versions.
	/// </summary>
	public class CmsPage : PageBase, ICmsPage
	{
		/// <summary>
		/// Null until Urls is read; SavePage rewrites the stored URLs only when it is set.
		/// </summary>
		internal List<ICmsUrl> urls;

		public string MenuName
		{
			get { return this.l.Str("MenuName"); }
			set { this.SetText("MenuName", value); }
		}

		public string Description
		{
			get { return this.l.Str("Description"); }
			set { this.SetText("Description", value); }
		}

		public string Title
		{
			get { return this.l.Str("Title"); }
			set { this.SetText("Title", value); }
		}

		public string Keywords
		{
			get { return this.l.Str("Keywords"); }
			set { this.SetText("Keywords", value); }
		}

		/// <summary>
		/// Setting a text of a language version the page lacks adds that version on SavePage.
		/// </summary>
		private void SetText(string name, string value)
		{
			// A null value is stored as an empty string.
			this.l[name] = value ?? string.Empty;
			this.textChanged = true;
		}

		/// <summary>
		/// Pages other than content pages have nothing to publish and count as published.
		/// </summary>
		public override PageStatus Status
		{
			// Setting the status still writes the language row, even for non-content pages, where
			// the getter ignores it.
			get { return this.PageType == CmsPageType.ContentPage ? base.Status : PageStatus.Published; }
			set { base.Status = value; }
		}

		public bool Navigable
		{
			get { return this.p.Get<bool>("Navigable"); }
			set { this.p["Navigable"] = value; }
		}

		public bool DenyAnonymous
		{
			get { return this.p.Get<bool>("DenyAnonymous"); }
			set { this.p["DenyAnonymous"] = value; }
		}

		public bool RequireCaching
		{
			get { return this.p.Get<bool>("RequireCaching"); }
			set { this.p["RequireCaching"] = value; }
		}

		public bool DisableViewState
		{
			get { return this.p.Get<bool>("DisableViewState"); }
			set { this.p["DisableViewState"] = value; }
		}

		public bool DenyIndexing
		{
			get { return this.p.Get<bool>("DenyIndexing"); }
			set { this.p["DenyIndexing"] = value; }
		}

		public bool RequireSSL
		{
			get { return this.p.Get<bool>("RequireSSL"); }
			set { this.p["RequireSSL"] = value; }
		}

		/// <summary>
		/// Null unless the page requires caching.
		/// </summary>
		public ICacheSettings CacheSettings
		{
			// Each read builds a new settings object. Setting null stores duration 0 and no
			// sliding expiration, but RequireCaching is left unchanged.
			get { return this.RequireCaching ? new PageCacheSettings(this.p.Get<int>("CacheDuration"), this.p.Get<bool>("CacheSliding")) : null; }
			set
			{
				this.p["CacheDuration"] = value == null ? 0 : value.Duration;
				this.p["CacheSliding"] = value != null && value.SlidingExpiration;
			}
		}

		public string StaticUrl
		{
			// This page's name and ParentID come from memory, while the ancestors' names are read
			// from the stored rows.
			get { return this.provider.GetStaticUrl(this.Name, this.ParentID); }
		}

		/// <summary>
		/// The URL at DefaultUrlIndex, or the static URL when the index is out of range.
		/// </summary>
		public ICmsUrl DefaultUrl
		{
			get
			{
				int index = this.DefaultUrlIndex;
				// New and copied pages store -1, so they fall back to a fresh URL object for the
				// static URL with ordinal -1.
				return index >= 0 && index < this.Urls.Count ? (ICmsUrl)this.Urls[index] : this.provider.NewUrl(this, this.StaticUrl, null, -1);
			}
		}

		public short DefaultUrlIndex
		{
			// Stored as int and narrowed to short on read.
			get { return (short)this.p.Get<int>("DefaultUrlIndex"); }
			set { this.p["DefaultUrlIndex"] = (int)value; }
		}

		public ICmsPage Parent
		{
			// A new object is loaded on each read, in the current language.
			get { return this.ParentID == Guid.Empty ? null : this.provider.GetCmsPage(this.ParentID); }
			set { this.ParentID = value == null ? Guid.Empty : value.ID; }
		}

		/// <summary>
		/// Permissions come from the parent page, or from the root for a top-level page.
		/// </summary>
		protected override ISecuredBase SecuredParent
		{
			// Parent is null at the top level, so the root's permissions apply there.
			get { return (ISecuredBase)this.Parent ?? this.provider.GetRootPage(); }
		}

		public Guid ParentID
		{
			get { return this.p.Get<Guid>("ParentID"); }
			set { this.p["ParentID"] = value; }
		}

		public int Ordinal
		{
			get { return this.p.Get<int>("Ordinal"); }
			set { this.p["Ordinal"] = value; }
		}

		public string ExternalUrl
		{
			get { return this.p.Str("ExternalUrl"); }
			set { this.p["ExternalUrl"] = value ?? string.Empty; }
		}

		public CmsPageType PageType
		{
			get { return (CmsPageType)Enum.Parse(typeof(CmsPageType), this.p.Str("PageType")); }
			set { this.p["PageType"] = value.ToString(); }
		}

		public IList Urls
		{
			get { return this.urls ?? (this.urls = this.provider.LoadUrls(this)); }
		}

		public IList<ICmsUrl> GetUrls()
		{
			// The cast holds because LoadUrls builds a List of ICmsUrl.
			return (IList<ICmsUrl>)this.Urls;
		}

		public ICmsUrl AddUrl(string url)
		{
			return this.AddUrl(url, null);
		}

		public ICmsUrl AddUrl(string url, string queryString)
		{
			// Using Count as the ordinal puts the URL last; SavePage sorts by Ordinal and then
			// renumbers by position.
			ICmsUrl item = this.provider.NewUrl(this, url, queryString, this.Urls.Count);
			this.Urls.Add(item);
			return item;
		}

		/// <summary>
		/// Removes every entry with the same ID; the store changes only on SavePage.
		/// </summary>
		public void DeleteUrl(ICmsUrl url)
		{
			((List<ICmsUrl>)this.GetUrls()).RemoveAll(item => item.ID == url.ID);
		}

		public void DeleteAllUrls()
		{
			// After clearing, SavePage deletes all stored URLs of the page, because the list is
			// loaded.
			this.Urls.Clear();
		}

		public IDictionary<int, IPageContent> LanguageVersions
		{
			// Keyed by LangID; each value is loaded exactly in its language, without fallback.
			get { return this.languages ?? (this.languages = this.provider.GetLanguageVersions(this)); }
		}

		public bool HasCurrentLanguageVersion
		{
			// Asks the store on each call and ignores unsaved language fields.
			get { return this.provider.HasLanguage(this.ID, DefaultCmsProvider.CurrentLang); }
		}

		public void DeleteLanguageVersion(IPageContent langVersion)
		{
			this.provider.DeleteLanguageVersion(this, langVersion);
		}

		public IList Pages
		{
			// Read from the store on each call and ordered by Ordinal.
			get { return this.provider.GetPages(this.ID); }
		}

		public void Publish()
		{
			// Publishes the version that was read (lang), not saveLang.
			this.provider.Publish(this, this.lang);
		}

		public void Archive()
		{
			// SetStatus calls SavePage, so any other pending changes on this object are stored
			// too.
			this.provider.SetStatus(this, PageStatus.Archived);
		}

		public void UpdateStatus(ApprovalStatus status)
		{
			// Writes WorkflowStatus to the stored row at once, without SavePage.
			this.provider.UpdateStatus(this, status);
		}

		public Guid WorkflowID
		{
			get { return this.p.Get<Guid>("WorkflowID"); }
		}

		public WorkflowInstance GetWorkflow()
		{
			return this.provider.GetWorkflow(this);
		}

		public string Owner
		{
			get { return this.p.Str("Owner"); }
		}

		public int DefaultOwnerRights
		{
			get { return PagePermission.DefaultOwnerRights; }
		}

		private class PageCacheSettings : ICacheSettings
		{
			public PageCacheSettings(int duration, bool slidingExpiration)
			{
				this.Duration = duration;
				this.SlidingExpiration = slidingExpiration;
			}

			public int Duration { get; set; }

			public bool SlidingExpiration { get; set; }
		}
	}

	/// <summary>
	/// A page template; Pages are the pages whose published or staged content uses it.
	/// </summary>
	public class PageTemplate : PageBase, IPageTemplate
	{
		public IList Pages
		{
			// The list is built in the current language, with each page appearing once.
			get { return this.provider.GetTemplatePages(this.ID); }
		}
	}

	/// <summary>
	/// The root of the page tree, which holds the top-level pages and their permissions.
	/// </summary>
	public class RootPage : PageBase, IRootPage
	{
		public override IStagedPage Staged
		{
			// With no staged copy, SetContent changes only the published content, and a new root
			// gets no version rows.
			get { return null; }
		}

		public IList Pages
		{
			// Top-level pages are those stored with an empty ParentID.
			get { return this.provider.GetPages(Guid.Empty); }
		}
	}
}
