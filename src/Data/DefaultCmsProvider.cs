using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using System.Web.UI;
using Nolics.ORMapper.Base;
using Telerik.Caching;
using Telerik.Cms.Configuration;
using Telerik.Cms.Exceptions;
using Telerik.Cms.Resources;
using Telerik.Localization;
using Telerik.Security;
using Telerik.Workflow;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// Keeps pages, templates, their versions and controls in one DataSet, saved with its schema as
	/// an XML file after each change.
	/// </summary>
	/// <remarks>
	/// Attributes: dataFile (default "~/App_Data/Cms.xml"; a "~" path is mapped in the web
	/// application, any other is taken from the application base folder), applicationName ("/"),
	/// securityProviderName (""), cachingProviderName (""), allowPageHistory (true),
	/// allowPageWorkflow (false), cachingMode (Provider).
	/// </remarks>
	public class DefaultCmsProvider : CmsProvider
	{
		/// <summary>
		/// The language id of the invariant culture, under which the default culture's version is kept.
		/// </summary>
		internal const int InvariantLang = 127;
		internal const int PageKind = 0, TemplateKind = 1, RootKind = 2;
		internal const int LiveKind = 0, StagedKind = 1, HistoryKind = 2;

		private static readonly string[] contentFields = { "TemplateID", "Theme", "MasterPage", "Version" };

		private readonly object syncRoot = new object();
		private DataSet data;
		private string dataFile, applicationName, securityProviderName, cachingProviderName;
		private bool allowPageHistory, allowPageWorkflow;
		private OutputCachingMode cachingMode;
		private SecurityManager securityManager;
		private CachingManager cache;

		#region Settings

		public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
				throw new ArgumentNullException("config");
			base.Initialize(string.IsNullOrEmpty(name) ? "DefaultCmsProvider" : name, config);
			string file = config["dataFile"] ?? "~/App_Data/Cms.xml";
			if (file.StartsWith("~"))
				file = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(file) : file.Substring(1).TrimStart('/');
			this.dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
			this.applicationName = config["applicationName"] ?? "/";
			this.securityProviderName = config["securityProviderName"] ?? string.Empty;
			this.cachingProviderName = config["cachingProviderName"] ?? string.Empty;
			this.allowPageHistory = config["allowPageHistory"] == null || bool.Parse(config["allowPageHistory"]);
			this.allowPageWorkflow = config["allowPageWorkflow"] != null && bool.Parse(config["allowPageWorkflow"]);
			this.cachingMode = config["cachingMode"] == null ? OutputCachingMode.Provider
				: (OutputCachingMode)Enum.Parse(typeof(OutputCachingMode), config["cachingMode"], true);
			this.data = CmsSchema.Create();
			if (File.Exists(this.dataFile))
				this.data.ReadXml(this.dataFile, XmlReadMode.IgnoreSchema);
		}

		public override string Application
		{
			get { return this.applicationName; }
		}

		public override SecurityManager SecurityManager
		{
			get { return this.securityManager ?? (this.securityManager = new SecurityManager(this.securityProviderName)); }
		}

		public override bool AllowPageHistory
		{
			get { return this.allowPageHistory; }
		}

		public override bool AllowPageWorkflow
		{
			get { return this.allowPageWorkflow; }
		}

		public override string SecurityProviderName
		{
			get { return this.securityProviderName; }
		}

		public override OutputCachingMode CachingMode
		{
			get { return this.cachingMode; }
		}

		/// <summary>
		/// Null when the caching mode is None; the AspNet mode takes its page settings from it too.
		/// </summary>
		public override CachingManager Cache
		{
			get
			{
				if (this.cache == null && this.cachingMode != OutputCachingMode.None)
					this.cache = new CachingManager(this.cachingProviderName);
				return this.cache;
			}
		}

		/// <summary>
		/// The language a page is read in: the current UI culture's id, or 127 for the default culture
		/// (and always with localization off).
		/// </summary>
		internal static int CurrentLang
		{
			get { return LocalizationManager.IsDefaultCulture ? InvariantLang : CultureInfo.CurrentUICulture.LCID; }
		}

		internal static string CurrentUser
		{
			get { return SecurityManager.GetCurrentUserName(); }
		}

		#endregion

		#region Pages and templates

		public override IPage GetPage(Guid id, bool forEdit)
		{
			lock (this.syncRoot)
				return this.Load(this.Find("Pages", id), CurrentLang, false);
		}

		public override ICmsPage GetCmsPage(Guid id)
		{
			return this.GetPage(id, false) as ICmsPage;
		}

		public override ICmsPage GetPageLanguageVersion(Guid pageID, int langID)
		{
			lock (this.syncRoot)
				return this.Load(this.Find("Pages", pageID), langID, true) as ICmsPage;
		}

		public override IPage GetChildPageByName(Guid parentId, string pageName)
		{
			return (IPage)this.First("Kind = 0 AND ParentID = '{0}' AND Name = '{1}'", parentId, Quote(pageName));
		}

		public override IPage GetPageByAdditionalUrl(string url)
		{
			lock (this.syncRoot)
			{
				DataRow[] urls = this.Select("Urls", null, "Url = '{0}'", Quote(url));
				return urls.Length == 0 ? null : this.Load(this.Find("Pages", urls[0]["PageID"]), CurrentLang, false);
			}
		}

		public override ICmsPage GetPageByWorkflow(Guid workflowID)
		{
			return (ICmsPage)this.First("Kind = 0 AND WorkflowID = '{0}'", workflowID);
		}

		public override IList GetPages()
		{
			return this.List("ParentID, Ordinal", "Kind = 0");
		}

		public override IList GetPages(Guid parentId)
		{
			return this.List("Ordinal", "Kind = 0 AND ParentID = '{0}'", parentId);
		}

		public override IRootPage GetRootPage()
		{
			return (IRootPage)this.First("Kind = 2");
		}

		public override IPageTemplate GetTemplate(string name)
		{
			return (IPageTemplate)this.First("Kind = 1 AND Name = '{0}'", Quote(name));
		}

		public override IList GetTemplates()
		{
			return this.List("Name", "Kind = 1");
		}

		/// <summary>
		/// Pages whose published or staged content uses the template.
		/// </summary>
		internal IList GetTemplatePages(Guid templateId)
		{
			ArrayList pages = new ArrayList();
			lock (this.syncRoot)
			{
				foreach (DataRow version in this.Select("Versions", null, "TemplateID = '{0}' AND Kind < 2", templateId))
				{
					IPage page = this.Load(this.Find("Pages", version["PageID"]), CurrentLang, false);
					if (page is ICmsPage && !pages.Contains(page))
						pages.Add(page);
				}
			}
			return pages;
		}

		/// <summary>
		/// Every page of a grid row, one per language version, filtered and sorted through a DataView.
		/// </summary>
		public override IList GetAllPages(int from, int maxRows, string sortExpr, IList<CmsQueryCondition> filter, out int totalRows)
		{
			DataTable table = new DataTable();
			foreach (string column in "ID Name MenuName Title Description Keywords Status WorkflowStatus LastModifier PageType Owner TemplateName".Split(' '))
				table.Columns.Add(column);
			table.Columns.Add("LangID", typeof(int));
			table.Columns.Add("DateModified", typeof(DateTime));
			table.Columns.Add("DateCreated", typeof(DateTime));
			lock (this.syncRoot)
			{
				foreach (DataRow page in this.Select("Pages", null, "Kind = 0"))
				{
					foreach (DataRow lang in this.Select("Languages", null, "PageID = '{0}'", page["ID"]))
					{
						DataRow staged = this.VersionRow((Guid)page["ID"], (int)lang["LangID"], StagedKind);
						DataRow template = staged == null ? null : this.Find("Pages", staged["TemplateID"]);
						table.Rows.Add(page["ID"].ToString(), page["Name"], lang["MenuName"], lang["Title"], lang["Description"], lang["Keywords"],
							(string)page["PageType"] == CmsPageType.ContentPage.ToString() ? lang["Status"] : PageStatus.Published.ToString(), page["WorkflowStatus"], lang["LastModifier"], page["PageType"], page["Owner"],
							template == null ? string.Empty : template["Name"], lang["LangID"], lang["DateModified"], page["DateCreated"]);
					}
				}
			}
			DataView view = new DataView(table, Filter(filter), sortExpr, DataViewRowState.CurrentRows);
			totalRows = view.Count;
			ArrayList result = new ArrayList();
			for (int i = Math.Max(from, 0); i < view.Count && (maxRows < 0 || i - from < maxRows); i++)
				result.Add(this.GetPageLanguageVersion(new Guid((string)view[i]["ID"]), (int)view[i]["LangID"]));
			return result;
		}

		public override IRootPage CreateRootPage()
		{
			lock (this.syncRoot)
			{
				DataRow row = this.AddRow("Pages", "ID", Guid.NewGuid(), "Kind", RootKind, "DateCreated", DateTime.Now, "Owner", CurrentUser);
				this.Save();
				return (IRootPage)this.Load(row, InvariantLang, false);
			}
		}

		/// <summary>
		/// The page is stored by SavePage, last among its siblings unless its Ordinal is changed.
		/// </summary>
		public override ICmsPage CreatePage(string name, Guid parentId)
		{
			PagePropertiesElement defaults = ConfigHelper.Handler != null ? ConfigHelper.Handler.Pages.DefaultProperties : new PagePropertiesElement();
			Fields page = NewPage(PageKind, name);
			page["ParentID"] = parentId;
			page["Navigable"] = defaults.Navigable;
			page["RequireCaching"] = defaults.RequireCaching;
			page["DisableViewState"] = defaults.DisableViewState;
			page["RequireSSL"] = defaults.RequireSSL;
			lock (this.syncRoot)
				page["Ordinal"] = this.Select("Pages", null, "Kind = 0 AND ParentID = '{0}'", parentId).Length;
			return (ICmsPage)this.New(page, CurrentLang, name);
		}

		/// <summary>
		/// The template is stored by SavePage.
		/// </summary>
		public override IPageTemplate CreateTemplate(string name)
		{
			return (IPageTemplate)this.New(NewPage(TemplateKind, name), InvariantLang, name);
		}

		/// <summary>
		/// The copy, with every language version, its history and, when recursive, the child pages,
		/// is stored last under parentId by SavePage. Additional URLs are not copied.
		/// </summary>
		public override ICmsPage DuplicatePage(ICmsPage page, string pageName, bool recursive, Guid parentId)
		{
			PageBase copy = this.Copy((PageBase)page, pageName);
			copy.p["ParentID"] = parentId;
			copy.p["Ordinal"] = int.MaxValue;
			copy.recursive = recursive;
			return (ICmsPage)copy;
		}

		/// <summary>
		/// The copy keeps the name until it is renamed, and is stored by SavePage.
		/// </summary>
		public override IPageTemplate DuplicateTemplate(IPageTemplate template)
		{
			return (IPageTemplate)this.Copy((PageBase)template, template.Name);
		}

		/// <summary>
		/// Stores the page's fields, its language version, header controls and URLs. A template whose
		/// name another template has throws ArgumentException.
		/// </summary>
		public override void SavePage(IPage page)
		{
			PageBase entity = (PageBase)page;
			Fields fields = entity.p;
			Guid id = fields.ID;
			bool template = entity is PageTemplate;
			List<string> commands = new List<string>();
			DataRow old;
			lock (this.syncRoot)
			{
				if (template && this.Select("Pages", null, "Kind = 1 AND Name = '{0}' AND ID <> '{1}'", Quote(entity.Name), id).Length > 0)
					throw new ArgumentException(Messages.templateNameExists_Message);
				old = this.Find("Pages", id);
				commands.Add(template ? "UpdateTemplate" : "UpdatePage");
				if (old != null && entity is CmsPage && !old["ParentID"].Equals(fields["ParentID"]))
					commands.Add("ParentChanged");
				if (old != null && entity is CmsPage && !old["Ordinal"].Equals(fields["Ordinal"]))
					commands.Add("PageOrdinalChanged");
			}
			this.Raise(true, id, page, commands.ToArray());
			lock (this.syncRoot)
			{
				old = this.Find("Pages", id);
				if (entity is CmsPage && (old == null || commands.Count > 1))
				{
					if (old != null)
						this.Place(id, (Guid)old["ParentID"], int.MaxValue);
					fields["Ordinal"] = this.Place(id, fields.Get<Guid>("ParentID"), fields.Get<int>("Ordinal"));
				}
				if (old == null && entity.copyOf != Guid.Empty)
					this.CopyPage(entity.copyOf, id, fields.Get<Guid>("ParentID"), entity.recursive);
				this.Put("Pages", fields);
				this.SaveLanguage(entity);
				if (old == null && entity.copyOf == Guid.Empty && !(entity is RootPage))
				{
					StagedPage staged = (StagedPage)entity.Staged;
					this.WriteContent(staged);
					this.CopyContent(this.Find("Versions", staged.v.ID), this.NewVersion(id, entity.lang, LiveKind), null);
				}
				else if (entity.contentChanged)
				{
					this.Put("Versions", entity.Live.v);
					if (entity.Staged != null)
						this.Put("Versions", ((StagedPage)entity.Staged).v);
				}
				if (entity.headers != null)
				{
					this.Remove(this.Select("HeaderControls", null, "PageID = '{0}' AND LangID = {1}", id, entity.lang));
					foreach (HeaderControl header in entity.headers)
						this.AddRow("HeaderControls", "PageID", id, "LangID", entity.lang, "Ordinal", entity.headers.IndexOf(header), "TagName", header.TagName, "Attributes", header.Encode());
				}
				CmsPage cmsPage = entity as CmsPage;
				if (cmsPage != null && cmsPage.urls != null)
				{
					this.Remove(this.Select("Urls", null, "PageID = '{0}'", id));
					cmsPage.urls.Sort((x, y) => x.Ordinal.CompareTo(y.Ordinal));
					foreach (CmsUrl url in cmsPage.urls)
					{
						Set(url.f, "PageID", id, "Ordinal", cmsPage.urls.IndexOf(url));
						this.Put("Urls", url.f);
					}
				}
				this.Save();
				entity.copyOf = Guid.Empty;
				entity.contentChanged = false;
			}
			this.Raise(false, id, page, commands.ToArray());
		}

		/// <summary>
		/// Writes the language fields when the version exists or its text was set; a version new to
		/// the page starts unpublished, with the template of the version the page was read in.
		/// </summary>
		private void SaveLanguage(PageBase entity)
		{
			if (entity is RootPage)
				return;
			Guid id = entity.ID;
			bool exists = this.Find("Languages", id, entity.saveLang) != null;
			if (!exists && !entity.isNew && !entity.textChanged)
				return;
			if (!exists && !entity.isNew)
			{
				foreach (int kind in new int[] { LiveKind, StagedKind })
				{
					DataRow source = this.VersionRow(id, entity.lang, StagedKind);
					DataRow version = this.NewVersion(id, entity.saveLang, kind);
					if (source != null)
						Set(version, "TemplateID", source["TemplateID"], "Theme", source["Theme"], "MasterPage", source["MasterPage"]);
				}
				entity.l["Status"] = PageStatus.New.ToString();
				entity.l["DateModified"] = DateTime.Now;
				entity.l["LastModifier"] = CurrentUser;
				entity.live = entity.staged = null;
			}
			entity.l["PageID"] = id;
			entity.l["LangID"] = entity.lang = entity.saveLang;
			this.Put("Languages", entity.l);
			entity.isNew = entity.textChanged = false;
			entity.languages = null;
		}

		public override void SetPageOrdinal(Guid pageId, int ordinal)
		{
			this.SetPageOrdinal(this.GetCmsPage(pageId), ordinal);
		}

		public override void SetPageOrdinal(ICmsPage page, int ordinal)
		{
			page.Ordinal = ordinal;
			this.SavePage(page);
		}

		public override void SetParent(Guid sourceId, Guid targetId, int ordinal)
		{
			this.SetParent(this.GetCmsPage(sourceId), targetId == Guid.Empty ? null : this.GetCmsPage(targetId), ordinal);
		}

		/// <summary>
		/// A null target moves the page to the top level; a negative ordinal puts it last.
		/// </summary>
		public override void SetParent(ICmsPage source, ICmsPage target, int ordinal)
		{
			source.ParentID = target == null ? Guid.Empty : target.ID;
			source.Ordinal = ordinal < 0 ? int.MaxValue : ordinal;
			this.SavePage(source);
		}

		public override void SetHomePage(ICmsPage page)
		{
			this.Raise(true, page.ID, page, "SetHomePage");
			this.SetVariable(Variables.HomePageID.ToString(), page.ID.ToString());
			this.Raise(false, page.ID, page, "SetHomePage");
		}

		public override void DeletePage(Guid id)
		{
			IPage page = this.GetPage(id, false);
			if (page != null)
				this.DeletePage(page);
		}

		/// <summary>
		/// Deletes the page or template with its language versions, history and child pages.
		/// </summary>
		public override void DeletePage(IPage page)
		{
			List<IPage> pages = new List<IPage>();
			this.Collect(page, pages);
			foreach (IPage item in pages)
				this.Raise(true, item.ID, item, "DeletePage");
			lock (this.syncRoot)
			{
				foreach (IPage item in pages)
				{
					this.RemoveVersions(this.Select("Versions", null, "PageID = '{0}'", item.ID));
					foreach (string table in new string[] { "Languages", "HeaderControls", "Urls", "Pages" })
						this.Remove(this.Select(table, null, (table == "Pages" ? "ID" : "PageID") + " = '{0}'", item.ID));
				}
				if (page is ICmsPage)
					this.Place(page.ID, ((ICmsPage)page).ParentID, int.MaxValue);
				this.Save();
			}
			foreach (IPage item in pages)
				this.Raise(false, item.ID, item, "DeletePage");
		}

		private void Collect(IPage page, List<IPage> pages)
		{
			pages.Add(page);
			if (page is ICmsPage)
				foreach (IPage child in this.GetPages(page.ID))
					this.Collect(child, pages);
		}

		/// <summary>
		/// Removes one language version; the event data is the culture name and the page.
		/// </summary>
		internal void DeleteLanguageVersion(CmsPage page, IPageContent langVersion)
		{
			int lang = langVersion.LangID;
			// Read now, so the page handed to the listeners still lists the version.
			IDictionary<int, IPageContent> versions = page.LanguageVersions;
			Pair data = new Pair(LocalizationHelper.GetPageCulture(langVersion).Name, page);
			this.Raise(true, page.ID, data, "DeleteLanguageVersion");
			lock (this.syncRoot)
			{
				this.RemoveVersions(this.Select("Versions", null, "PageID = '{0}' AND LangID = {1}", page.ID, lang));
				foreach (string table in new string[] { "Languages", "HeaderControls" })
					this.Remove(this.Select(table, null, "PageID = '{0}' AND LangID = {1}", page.ID, lang));
				this.Save();
			}
			this.Raise(false, page.ID, data, "DeleteLanguageVersion");
		}

		internal IDictionary<int, IPageContent> GetLanguageVersions(PageBase page)
		{
			Dictionary<int, IPageContent> versions = new Dictionary<int, IPageContent>();
			lock (this.syncRoot)
			{
				DataRow row = this.Find("Pages", page.ID);
				foreach (DataRow lang in this.Select("Languages", "LangID", "PageID = '{0}'", page.ID))
					versions[(int)lang["LangID"]] = this.Load(row, (int)lang["LangID"], true);
			}
			return versions;
		}

		internal bool HasLanguage(Guid pageId, int lang)
		{
			lock (this.syncRoot)
				return this.Find("Languages", pageId, lang) != null;
		}

		/// <summary>
		/// The page's URL from the names of its ancestors, e.g. "~/about/team.aspx".
		/// </summary>
		internal string GetStaticUrl(string name, Guid parentId)
		{
			string separator = ConfigHelper.Handler != null ? ConfigHelper.Handler.PathSeparator : "/";
			List<string> names = new List<string>(new string[] { name });
			lock (this.syncRoot)
			{
				for (DataRow row = this.Find("Pages", parentId); row != null; row = this.Find("Pages", row["ParentID"]))
					names.Insert(0, (string)row["Name"]);
			}
			return "~/" + string.Join(separator, names.ToArray()) + (ConfigHelper.Handler != null ? ConfigHelper.Handler.PageExtension : ".aspx");
		}

		#endregion

		#region Versions

		internal StagedPage LoadVersion(PageBase page, int kind)
		{
			lock (this.syncRoot)
			{
				DataRow row = page.isNew ? null : this.VersionRow(page.ID, page.lang, kind);
				return new StagedPage(page, row != null ? new Fields(row) : NewFields("Versions", "ID", Guid.NewGuid(), "PageID", page.ID,
					"LangID", page.lang, "Kind", kind, "DateModified", DateTime.Now, "Modifier", CurrentUser));
			}
		}

		internal IStagedPage GetVersion(PageBase page, int version)
		{
			lock (this.syncRoot)
			{
				DataRow[] rows = this.Select("Versions", null, "PageID = '{0}' AND LangID = {1} AND Kind = 2 AND Version = {2}", page.ID, page.lang, version);
				return rows.Length == 0 ? null : new StagedPage(page, new Fields(rows[0]));
			}
		}

		/// <summary>
		/// History versions, newest first; a maxRows of 0 or less (a grid that does not page) returns all from the start row on.
		/// </summary>
		internal IList<IStagedPage> GetHistory(PageBase page, int from, int maxRows, out int totalRows)
		{
			List<IStagedPage> history = new List<IStagedPage>();
			lock (this.syncRoot)
			{
				DataRow[] rows = this.Select("Versions", "Version DESC", "PageID = '{0}' AND LangID = {1} AND Kind = 2", page.ID, page.lang);
				totalRows = rows.Length;
				for (int i = Math.Max(from, 0); i < rows.Length && (maxRows <= 0 || i - from < maxRows); i++)
					history.Add(new StagedPage(page, new Fields(rows[i])));
			}
			return history;
		}

		/// <summary>
		/// Writes a content's fields and, when they were read, its controls.
		/// </summary>
		internal void StoreContent(StagedPage content)
		{
			if (content.page.isNew)
				return;
			lock (this.syncRoot)
			{
				this.WriteContent(content);
				this.Save();
			}
		}

		private void WriteContent(StagedPage content)
		{
			this.Put("Versions", content.v);
			if (content.controls == null)
				return;
			this.Remove(this.Select("Controls", null, "OwnerID = '{0}'", content.v.ID));
			foreach (CmsWebControl control in content.controls)
			{
				control.f["OwnerID"] = content.v.ID;
				control.f["Properties"] = control.Encode();
				this.Put("Controls", control.f);
			}
		}

		/// <summary>
		/// Locks the staged copy for the current user; checking out a history version first copies it
		/// into the staged copy. Throws PageLockedException when another user holds the lock.
		/// </summary>
		internal IStagedPage CheckOut(StagedPage content)
		{
			string user = CurrentUser;
			PageBase page = content.page;
			lock (this.syncRoot)
			{
				DataRow staged = page.isNew ? null : this.VersionRow(page.ID, content.LangID, StagedKind) ?? this.NewVersion(page.ID, content.LangID, StagedKind);
				Fields current = staged == null ? content.v : new Fields(staged);
				if (current.Get<bool>("Locked") && !string.Equals(current.Str("Modifier"), user, StringComparison.OrdinalIgnoreCase))
					throw new PageLockedException(current.Str("Modifier"));
				if (staged == null)
				{
					Set(content.v, "Locked", true, "Modifier", user);
					return content;
				}
				if (content.Kind == HistoryKind)
					this.CopyContent(this.Find("Versions", content.v.ID), staged, null);
				Set(staged, "Locked", true, "Modifier", user);
				this.Save();
				return page.staged = new StagedPage(page, new Fields(staged));
			}
		}

		/// <summary>
		/// Stores the staged copy as a new version and unlocks it; publishes it too unless pages go
		/// through the approval workflow, which then starts again for the page.
		/// </summary>
		internal void CheckIn(StagedPage content)
		{
			PageBase page = content.page;
			string user = CurrentUser;
			lock (this.syncRoot)
			{
				int version = 0;
				foreach (DataRow row in this.Select("Versions", null, "PageID = '{0}' AND LangID = {1}", page.ID, content.LangID))
					version = Math.Max(version, (int)row["Version"]);
				Set(content.v, "Version", version + 1, "Locked", false, "Modifier", user, "DateModified", DateTime.Now);
				this.WriteContent(content);
				if (!this.allowPageHistory)
					this.RemoveVersions(this.Select("Versions", null, "PageID = '{0}' AND LangID = {1} AND Kind = 2", page.ID, content.LangID));
				DataRow staged = this.Find("Versions", content.v.ID);
				DataRow history = this.NewVersion(page.ID, content.LangID, HistoryKind);
				this.CopyContent(staged, history, null);
				Set(history, "Modifier", user, "DateModified", staged["DateModified"]);
				DataRow lang = this.Find("Languages", page.ID, content.LangID);
				if (lang != null)
					Set(lang, "DateModified", staged["DateModified"], "LastModifier", user);
				this.Save();
				page.l["DateModified"] = staged["DateModified"];
				page.l["LastModifier"] = user;
			}
			if (!this.allowPageWorkflow || !(page is CmsPage))
				this.Publish(page, content.LangID);
			else
			{
				// The new version goes through a fresh approval workflow, kept under the page's WorkflowID;
				// a page stored without one gets its own now.
				if (((CmsPage)page).WorkflowID == Guid.Empty)
					lock (this.syncRoot)
					{
						page.p["WorkflowID"] = this.Find("Pages", page.ID)["WorkflowID"] = Guid.NewGuid();
						this.Save();
					}
				WorkflowInstance workflow = WorkflowRuntime.Instance.CreateWorkflow(typeof(PageWorkflow), ((CmsPage)page).WorkflowID);
				this.UpdateStatus((CmsPage)page, ((ApprovalWorkflow)workflow.Activity).ApprovalStatus);
			}
		}

		/// <summary>
		/// Unlocks the staged copy and puts back the last checked-in content.
		/// </summary>
		internal void UndoCheckOut(StagedPage content)
		{
			PageBase page = content.page;
			lock (this.syncRoot)
			{
				DataRow staged = this.Find("Versions", content.v.ID);
				if (staged == null)
					return;
				DataRow[] history = this.Select("Versions", "Version DESC", "PageID = '{0}' AND LangID = {1} AND Kind = 2", page.ID, content.LangID);
				DataRow source = history.Length > 0 ? history[0] : this.VersionRow(page.ID, content.LangID, LiveKind);
				if (source != null)
					this.CopyContent(source, staged, null);
				staged["Locked"] = false;
				this.Save();
				content.Reload(staged);
			}
		}

		/// <summary>
		/// Makes a history version the staged and published content, dropping the later versions.
		/// </summary>
		internal void Rollback(StagedPage content)
		{
			PageBase page = content.page;
			lock (this.syncRoot)
			{
				this.RemoveVersions(this.Select("Versions", null, "PageID = '{0}' AND LangID = {1} AND Kind = 2 AND Version > {2}", page.ID, content.LangID, content.Version));
				DataRow staged = this.VersionRow(page.ID, content.LangID, StagedKind) ?? this.NewVersion(page.ID, content.LangID, StagedKind);
				this.CopyContent(this.Find("Versions", content.v.ID), staged, null);
				Set(staged, "Locked", false, "Modifier", CurrentUser, "DateModified", DateTime.Now);
				this.Save();
				page.staged = null;
			}
			this.Publish(page, content.LangID);
		}

		/// <summary>
		/// Copies the staged content of a language version into its published content. The first
		/// publication raises PublishNew, later ones Publish; a change in the URL rewrite services of
		/// the published controls raises PageUrlRewriteServiceChange.
		/// </summary>
		internal void Publish(PageBase page, int lang)
		{
			List<string> commands = new List<string>();
			lock (this.syncRoot)
			{
				DataRow language = this.Find("Languages", page.ID, lang);
				commands.Add(language != null && (string)language["Status"] == PageStatus.New.ToString() && page is CmsPage ? "PublishNew" : "Publish");
			}
			this.Raise(true, page.ID, page, commands.ToArray());
			lock (this.syncRoot)
			{
				DataRow staged = this.VersionRow(page.ID, lang, StagedKind);
				DataRow live = this.VersionRow(page.ID, lang, LiveKind) ?? this.NewVersion(page.ID, lang, LiveKind);
				if (staged != null)
					this.CopyContent(staged, live, null);
				DataRow language = this.Find("Languages", page.ID, lang);
				if (language != null)
					language["Status"] = PageStatus.Published.ToString();
				DataRow row = this.Find("Pages", page.ID);
				string services = this.GetServices((Guid)live["ID"]);
				if (page is CmsPage && row != null && services != (string)row["Services"])
				{
					row["Services"] = page.p["Services"] = services;
					commands.Add("PageUrlRewriteServiceChange");
				}
				// Under approval the stored status follows the workflow, which publishes last.
				if (page is CmsPage && row != null && this.allowPageWorkflow)
					row["WorkflowStatus"] = page.p["WorkflowStatus"] = ApprovalStatus.Published.ToString();
				this.Save();
				if (page.lang == lang)
					page.l["Status"] = PageStatus.Published.ToString();
				page.live = null;
			}
			this.Raise(false, page.ID, page, commands.ToArray());
		}

		internal void SetStatus(PageBase page, PageStatus status)
		{
			page.Status = status;
			this.SavePage(page);
		}

		internal void UpdateStatus(CmsPage page, ApprovalStatus status)
		{
			lock (this.syncRoot)
			{
				page.p["WorkflowStatus"] = status.ToString();
				DataRow row = this.Find("Pages", page.ID);
				if (row != null)
				{
					row["WorkflowStatus"] = status.ToString();
					this.Save();
				}
			}
		}

		/// <summary>
		/// The page's approval workflow, started by its first check-in while workflow is on.
		/// </summary>
		internal WorkflowInstance GetWorkflow(CmsPage page)
		{
			return this.allowPageWorkflow ? WorkflowRuntime.Instance.GetWorkflow(page.WorkflowID) : null;
		}

		/// <summary>
		/// The types of the published controls that rewrite URLs below the page, joined by ";".
		/// </summary>
		private string GetServices(Guid versionId)
		{
			List<string> names = new List<string>();
			foreach (DataRow row in this.Select("Controls", "Ordinal", "OwnerID = '{0}' AND IsAscx = false", versionId))
			{
				Type type = CmsWebControl.FindType((string)row["TypeName"]);
				if (type != null && typeof(Telerik.Web.IUrlRewriterService).IsAssignableFrom(type) && !names.Contains((string)row["TypeName"]))
					names.Add((string)row["TypeName"]);
			}
			return string.Join(";", names.ToArray());
		}

		#endregion

		#region Controls

		internal List<ICmsWebControl> LoadControls(Guid versionId)
		{
			List<ICmsWebControl> controls = new List<ICmsWebControl>();
			lock (this.syncRoot)
			{
				foreach (DataRow row in this.Select("Controls", "Ordinal", "OwnerID = '{0}'", versionId))
					controls.Add(new CmsWebControl(this, new Fields(row)));
			}
			return controls;
		}

		/// <summary>
		/// The control from a staged copy when forEdit is true, else from published content.
		/// </summary>
		public override ICmsWebControl GetControl(Guid id, bool forEdit)
		{
			lock (this.syncRoot)
			{
				DataRow[] rows = this.Select("Controls", null, "ID = '{0}'", id);
				DataRow row = Array.Find(rows, r => {
					DataRow version = this.Find("Versions", r["OwnerID"]);
					return version != null && (int)version["Kind"] == (forEdit ? StagedKind : LiveKind);
				});
				row = row ?? (rows.Length > 0 ? rows[0] : null);
				return row == null ? null : new CmsWebControl(this, new Fields(row));
			}
		}

		public override void SaveControl(ICmsWebControl control)
		{
			CmsWebControl item = (CmsWebControl)control;
			lock (this.syncRoot)
			{
				item.f["Properties"] = item.Encode();
				this.Put("Controls", item.f);
				this.Save();
			}
		}

		/// <summary>
		/// One control of each id whose type name, or ascx path, is typeName.
		/// </summary>
		public override IList GetControls(string typeName, bool isAscx)
		{
			ArrayList controls = new ArrayList();
			List<Guid> ids = new List<Guid>();
			lock (this.syncRoot)
			{
				foreach (DataRow row in this.Select("Controls", null, "TypeName = '{0}' AND IsAscx = {1}", Quote(typeName), isAscx))
				{
					if (!ids.Contains((Guid)row["ID"]))
					{
						ids.Add((Guid)row["ID"]);
						controls.Add(new CmsWebControl(this, new Fields(row)));
					}
				}
			}
			return controls;
		}

		public override IList GetPagesForControl(Type type)
		{
			ArrayList pages = new ArrayList();
			foreach (ICmsWebControl control in this.GetControls(type.FullName + ", " + type.Assembly.GetName().Name, false))
				foreach (IPage page in control.GetPages())
					if (!pages.Contains(page))
						pages.Add(page);
			return pages;
		}

		/// <summary>
		/// The pages, in the language of the content, whose content of the kind holds the control.
		/// </summary>
		internal List<PageBase> GetControlOwners(Guid controlId, int kind)
		{
			List<PageBase> pages = new List<PageBase>();
			lock (this.syncRoot)
			{
				foreach (DataRow row in this.Select("Controls", null, "ID = '{0}'", controlId))
				{
					DataRow version = this.Find("Versions", row["OwnerID"]);
					if (version != null && (int)version["Kind"] == kind)
					{
						PageBase page = this.Load(this.Find("Pages", version["PageID"]), (int)version["LangID"], true);
						if (page != null)
							pages.Add(page);
					}
				}
			}
			return pages;
		}

		/// <summary>
		/// The staged controls of the given language of a page, or its published ones when it has no
		/// staged copy.
		/// </summary>
		internal StagedPage GetLanguageContent(PageBase page, int lang)
		{
			lock (this.syncRoot)
			{
				DataRow row = this.VersionRow(page.ID, lang, StagedKind) ?? this.VersionRow(page.ID, lang, LiveKind);
				return row == null ? null : new StagedPage(page, new Fields(row));
			}
		}

		#endregion

		#region Header controls, URLs, variables and page cache

		internal List<IHeaderControl> LoadHeaders(PageBase page)
		{
			List<IHeaderControl> headers = new List<IHeaderControl>();
			lock (this.syncRoot)
			{
				foreach (DataRow row in this.Select("HeaderControls", "Ordinal", "PageID = '{0}' AND LangID = {1}", page.ID, page.lang))
					headers.Add(new HeaderControl((string)row["TagName"], (string)row["Attributes"]));
			}
			return headers;
		}

		internal List<ICmsUrl> LoadUrls(CmsPage page)
		{
			List<ICmsUrl> urls = new List<ICmsUrl>();
			lock (this.syncRoot)
			{
				foreach (DataRow row in this.Select("Urls", "Ordinal", "PageID = '{0}'", page.ID))
					urls.Add(new CmsUrl(this, new Fields(row), page));
			}
			return urls;
		}

		internal CmsUrl NewUrl(CmsPage page, string url, string queryString, int ordinal)
		{
			return new CmsUrl(this, NewFields("Urls", "ID", Guid.NewGuid(), "PageID", page.ID, "Url", url, "QueryString", queryString ?? string.Empty, "Ordinal", ordinal), page);
		}

		public override IList GetUrls()
		{
			ArrayList urls = new ArrayList();
			lock (this.syncRoot)
			{
				foreach (DataRow row in this.Select("Urls", "Ordinal", string.Empty))
					urls.Add(new CmsUrl(this, new Fields(row), null));
			}
			return urls;
		}

		public override string GetVariable(string name)
		{
			lock (this.syncRoot)
			{
				DataRow row = this.Find("Variables", name);
				return row == null ? null : (string)row["Value"];
			}
		}

		public override void SetVariable(string name, string value)
		{
			lock (this.syncRoot)
			{
				this.Put("Variables", NewFields("Variables", "Name", name, "Value", value ?? string.Empty));
				this.Save();
			}
		}

		public override string GetPageFromCache(string url)
		{
			lock (this.syncRoot)
			{
				DataRow row = this.Find("PageCache", url);
				return row == null ? null : (string)row["Response"];
			}
		}

		public override void AddPageToCache(string url, string response)
		{
			lock (this.syncRoot)
			{
				this.Put("PageCache", NewFields("PageCache", "Url", url, "Response", response));
				this.Save();
			}
		}

		public override void ClearPageCache()
		{
			lock (this.syncRoot)
			{
				this.data.Tables["PageCache"].Clear();
				this.Save();
			}
		}

		public override DataSet Export()
		{
			lock (this.syncRoot)
				return this.data.Copy();
		}

		/// <summary>
		/// Replaces the whole store with the tables and columns of source that match it.
		/// </summary>
		public override void Import(DataSet source)
		{
			MemoryStream stream = new MemoryStream();
			source.WriteXml(stream, XmlWriteMode.IgnoreSchema);
			stream.Position = 0;
			lock (this.syncRoot)
			{
				this.data.Clear();
				this.data.ReadXml(stream, XmlReadMode.IgnoreSchema);
				this.Save();
			}
		}

		#endregion

		#region Store

		/// <summary>
		/// Builds the entity for a stored page. A page is read in lang, or, unless exact is true,
		/// in the default language or its first one when it has no version in lang.
		/// </summary>
		private PageBase Load(DataRow row, int lang, bool exact)
		{
			if (row == null)
				return null;
			Fields page = new Fields(row);
			int kind = page.Get<int>("Kind");
			if (kind != PageKind)
				lang = InvariantLang;
			DataRow[] langs = this.Select("Languages", "LangID", "PageID = '{0}'", page.ID);
			DataRow langRow = Array.Find(langs, r => (int)r["LangID"] == lang);
			if (langRow == null && exact && kind == PageKind)
				return null;
			if (langRow == null && langs.Length > 0)
				langRow = Array.Find(langs, r => (int)r["LangID"] == InvariantLang) ?? langs[0];
			return this.Create(page, langRow != null ? new Fields(langRow)
				: NewFields("Languages", "PageID", page.ID, "LangID", lang, "Status", PageStatus.Published.ToString()), lang);
		}

		private PageBase Create(Fields page, Fields language, int saveLang)
		{
			int kind = page.Get<int>("Kind");
			PageBase result = kind == PageKind ? new CmsPage() : kind == TemplateKind ? (PageBase)new PageTemplate() : new RootPage();
			result.Init(this, page, language, saveLang);
			return result;
		}

		private PageBase New(Fields page, int lang, string menuName)
		{
			PageBase result = this.Create(page, NewFields("Languages", "PageID", page.ID, "LangID", lang, "MenuName", menuName,
				"Status", PageStatus.New.ToString(), "DateModified", DateTime.Now, "LastModifier", CurrentUser), lang);
			result.isNew = true;
			return result;
		}

		private PageBase Copy(PageBase source, string name)
		{
			Fields page = new Fields(source.p);
			Set(page, "ID", Guid.NewGuid(), "Name", name, "WorkflowID", Guid.NewGuid(), "WorkflowStatus", string.Empty,
				"DateCreated", DateTime.Now, "Owner", CurrentUser, "DefaultUrlIndex", -1);
			Fields language = new Fields(source.l);
			language["PageID"] = page.ID;
			PageBase copy = this.Create(page, language, source.lang);
			copy.isNew = true;
			copy.copyOf = source.ID;
			return copy;
		}

		private static Fields NewPage(int kind, string name)
		{
			return NewFields("Pages", "ID", Guid.NewGuid(), "Kind", kind, "Name", name, "PageType", CmsPageType.ContentPage.ToString(),
				"DateCreated", DateTime.Now, "Owner", CurrentUser, "WorkflowID", Guid.NewGuid(), "DefaultUrlIndex", -1);
		}

		/// <summary>
		/// Copies a stored page's rows under a new id, with new ids for its controls.
		/// </summary>
		private void CopyPage(Guid sourceId, Guid newId, Guid parentId, bool recursive)
		{
			this.CopyRow(this.Find("Pages", sourceId), "ID", newId, "ParentID", parentId, "WorkflowID", Guid.NewGuid(), "DefaultUrlIndex", -1);
			foreach (string table in new string[] { "Languages", "HeaderControls" })
				foreach (DataRow row in this.Select(table, null, "PageID = '{0}'", sourceId))
					this.CopyRow(row, "PageID", newId);
			Dictionary<object, Guid> ids = new Dictionary<object, Guid>();
			foreach (DataRow row in this.Select("Versions", null, "PageID = '{0}'", sourceId))
				this.CopyContent(row, this.CopyRow(row, "ID", Guid.NewGuid(), "PageID", newId, "Locked", false), ids);
			if (recursive)
				foreach (DataRow child in this.Select("Pages", "Ordinal", "Kind = 0 AND ParentID = '{0}'", sourceId))
					this.CopyPage((Guid)child["ID"], Guid.NewGuid(), newId, true);
		}

		/// <summary>
		/// Copies a version's content and controls into another; ids, when given, maps the old
		/// control ids to new ones.
		/// </summary>
		private void CopyContent(DataRow from, DataRow to, Dictionary<object, Guid> ids)
		{
			foreach (string name in contentFields)
				to[name] = from[name];
			this.Remove(this.Select("Controls", null, "OwnerID = '{0}'", to["ID"]));
			foreach (DataRow control in this.Select("Controls", null, "OwnerID = '{0}'", from["ID"]))
			{
				Guid id = (Guid)control["ID"];
				if (ids != null && !ids.TryGetValue(control["ID"], out id))
					ids[control["ID"]] = id = Guid.NewGuid();
				this.CopyRow(control, "OwnerID", to["ID"], "ID", id);
			}
		}

		/// <summary>
		/// Puts a page at ordinal among the other pages under parentId (last when out of range) and
		/// numbers them again from 0; returns the ordinal it got.
		/// </summary>
		private int Place(Guid id, Guid parentId, int ordinal)
		{
			DataRow[] siblings = this.Select("Pages", "Ordinal", "Kind = 0 AND ParentID = '{0}' AND ID <> '{1}'", parentId, id);
			if (ordinal < 0 || ordinal > siblings.Length)
				ordinal = siblings.Length;
			for (int i = 0; i < siblings.Length; i++)
				siblings[i]["Ordinal"] = i < ordinal ? i : i + 1;
			return ordinal;
		}

		private DataRow VersionRow(Guid pageId, int lang, int kind)
		{
			DataRow[] rows = this.Select("Versions", null, "PageID = '{0}' AND LangID = {1} AND Kind = {2}", pageId, lang, kind);
			return rows.Length == 0 ? null : rows[0];
		}

		private DataRow NewVersion(Guid pageId, int lang, int kind)
		{
			return this.AddRow("Versions", "ID", Guid.NewGuid(), "PageID", pageId, "LangID", lang, "Kind", kind, "DateModified", DateTime.Now, "Modifier", CurrentUser);
		}

		private DataRow[] Select(string table, string sort, string filter, params object[] args)
		{
			return this.data.Tables[table].Select(string.Format(CultureInfo.InvariantCulture, filter, args), sort);
		}

		private DataRow Find(string table, params object[] key)
		{
			return this.data.Tables[table].Rows.Find(key);
		}

		private ArrayList List(string sort, string filter, params object[] args)
		{
			ArrayList pages = new ArrayList();
			lock (this.syncRoot)
			{
				int lang = CurrentLang;
				foreach (DataRow row in this.Select("Pages", sort, filter, args))
					pages.Add(this.Load(row, lang, false));
			}
			return pages;
		}

		private object First(string filter, params object[] args)
		{
			ArrayList pages = this.List(null, filter, args);
			return pages.Count == 0 ? null : pages[0];
		}

		/// <summary>
		/// Writes the fields to the row with their key, adding it when there is none.
		/// </summary>
		private DataRow Put(string table, Fields fields)
		{
			DataTable rows = this.data.Tables[table];
			DataRow row = rows.Rows.Find(Array.ConvertAll(rows.PrimaryKey, column => fields[column.ColumnName]));
			if (row == null)
			{
				row = rows.NewRow();
				fields.CopyTo(row);
				rows.Rows.Add(row);
			}
			else
				fields.CopyTo(row);
			return row;
		}

		private DataRow AddRow(string table, params object[] values)
		{
			DataRow row = this.data.Tables[table].NewRow();
			Set(row, values);
			row.Table.Rows.Add(row);
			return row;
		}

		private DataRow CopyRow(DataRow source, params object[] values)
		{
			DataRow row = source.Table.NewRow();
			row.ItemArray = source.ItemArray;
			Set(row, values);
			row.Table.Rows.Add(row);
			return row;
		}

		private void Remove(IEnumerable rows)
		{
			foreach (DataRow row in rows)
				row.Table.Rows.Remove(row);
		}

		private void RemoveVersions(DataRow[] versions)
		{
			foreach (DataRow version in versions)
				this.Remove(this.Select("Controls", null, "OwnerID = '{0}'", version["ID"]));
			this.Remove(versions);
		}

		/// <summary>
		/// Sets name/value pairs on a row.
		/// </summary>
		private static void Set(DataRow row, params object[] values)
		{
			for (int i = 0; i < values.Length; i += 2)
				row[(string)values[i]] = values[i + 1];
		}

		private static void Set(Fields fields, params object[] values)
		{
			for (int i = 0; i < values.Length; i += 2)
				fields[(string)values[i]] = values[i + 1];
		}

		private static Fields NewFields(string table, params object[] values)
		{
			Fields fields = new Fields(CmsSchema.Empty.Tables[table]);
			Set(fields, values);
			return fields;
		}

		private void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(this.dataFile));
			string temp = this.dataFile + ".tmp";
			this.data.WriteXml(temp, XmlWriteMode.WriteSchema);
			if (File.Exists(this.dataFile))
				File.Delete(this.dataFile);
			File.Move(temp, this.dataFile);
		}

		private static string Quote(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}

		/// <summary>
		/// The row filter for the conditions: Equal is "=", Like is "LIKE", joined by AND or OR.
		/// </summary>
		private static string Filter(IList<CmsQueryCondition> conditions)
		{
			if (conditions == null)
				return null;
			StringBuilder filter = new StringBuilder();
			foreach (CmsQueryCondition condition in conditions)
			{
				if (filter.Length > 0)
					filter.Append(condition.ConditionOr ? " OR " : " AND ");
				bool like = condition.Condition == QueryCondition.Like;
				string value = Convert.ToString(condition.Value, CultureInfo.InvariantCulture);
				if (!(condition.Value is int || condition.Value is short || condition.Value is long))
				{
					value = Quote(value);
					// Wildcards are kept at the ends only; inside they are matched as they are.
					if (like)
						value = Regex.Replace(value, @"(?<=.)[\[\]\*%](?=.)", "[$0]");
					value = "'" + value + "'";
				}
				filter.Append(condition.Path).Append(like ? " LIKE " : " = ").Append(value);
			}
			return filter.ToString();
		}

		private void Raise(bool before, Guid id, object data, params string[] commands)
		{
			foreach (string command in commands)
			{
				if (before)
					CmsManager.RaiseExecuting(this, new ExecutingEventArgs(command, id, data));
				else
					CmsManager.RaiseExecuted(this, new ExecutedEventArgs(command, id, data));
			}
		}

		#endregion
	}
}
