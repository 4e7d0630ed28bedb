/*
 * Composite control that lists the saved versions of a page or template in a templated grid and
 * lets the user preview a version, roll back to it or restore it. The list is built in OnInit from
 * a template file: ListTemplatePath first, then the configured default. A PageHistoryDataSource
 * feeds the grid by raising ObjectCreating for the source page, which comes from the last data
 * binding or from the parent IPageSourceContainer. Row binding decides, for each row, the preview
 * script and whether the rollback and restore buttons show. Those commands, or client postbacks
 * that carry a version in a hidden field, demand rights first. Afterwards the RolledBack or
 * Restored handlers run, or the control rebinds itself when none are attached.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using Telerik.Cms;
using Telerik.Cms.Configuration;
using Telerik.Cms.Web;
using Telerik.Utilities;

using Res = Telerik.Cms.Resources.Messages;
using Security = Telerik.Cms.Security;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;
using Telerik.Localization;
using Telerik.Web.UI;

namespace Telerik.Cms.Web.UI
{
	[ToolboxData("<{0}:PageHistory runat=server></{0}:PageHistory>")]
    public class PageHistory : CompositeDataBoundControl, IPostBackEventHandler
    {
        /// <summary>
        /// The parent is asked for the source page whenever none has been bound (see
        /// EnsureDataSource).
        /// </summary>
        public PageHistory(IPageSourceContainer parent)
		{
			this.parent = parent;
		}

        #region Properties

        /// <summary>
        /// Created on first access and then reused for the lifetime of this control instance.
        /// </summary>
        internal Telerik.Cms.CmsManager Manager
        {
            get
            {
                if (manager == null)
                    manager = new Telerik.Cms.CmsManager();

                return manager;
            }
        }


        /// <summary>
        /// The index found on the first data row is cached in this field and reused for every later
        /// row, so all rows are expected to share one column layout.
        /// </summary>
        private int actionsColIndex = -2; // -2 - not init; -1 - not found actions column; 0.. actions col index

		/// <summary>
		/// Gets or sets the path to the template file that provides the layout for the list and its items.
		/// </summary>
		public string ListTemplatePath
		{
			// Returns an empty string in place of null.
			get
			{
				string path = (string)this.ViewState["ListTemplatePath"];
				if (!string.IsNullOrEmpty(path))
					return path;
				else
					return string.Empty;
			}
			set
			{
				this.ViewState["ListTemplatePath"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the template that provides the layout for the list and its items.
		/// </summary>
		[TemplateContainer(typeof(ManagePagesGrid))]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue(null)]
		public ITemplate ListTemplate
		{
			// Only takes effect if set before CreateChildControls runs; when set, no template file
			// is loaded.
			get
			{
				return this.listTemplate;
			}
			set
			{
				this.listTemplate = value;
			}
		}

        /// <summary>
        /// Null until the list container has been built.
        /// </summary>
        public MultiView HistoryMultiView {
            get {
                if (this.listCnt != null)
                    return this.listCnt.HistoryMultiView;

                return null;
            }
        }

        #endregion Properties

        #region Public members
        /// <summary>
        /// Both are empty, so the control emits no wrapping element and renders only its children.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer) { }
        public override void RenderEndTag(HtmlTextWriter writer) { }

        /// <summary>
        /// The list is built once, as soon as the control is in the page, and data binding only
        /// binds its grid again: so the grid asks for control state at the same place on every
        /// request (Mono hands control state out by that order).
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
                // Building from an empty array with dataBinding false creates every child without
                // binding the grid, and ChildControlsCreated keeps them from being built a second
                // time.
                this.CreateChildControls(new object[0], false);
                this.ChildControlsCreated = true;
            }
        }

        /// <summary>
        /// Once the list exists, binding only takes the first item as the source page and rebinds
        /// the grid. The base call, which rebuilds the child controls, runs only when the list was
        /// never built (no Page during OnInit). A null or empty source keeps the previous source
        /// page.
        /// </summary>
        protected override void PerformDataBinding(IEnumerable data)
        {
            if (this.listCnt == null)
            {
                base.PerformDataBinding(data);
                return;
            }
            IEnumerator enumerator = data == null ? null : data.GetEnumerator();
            if (enumerator != null && enumerator.MoveNext())
                this.sourcePage = (IPage)enumerator.Current;
            if (this.sourcePage != null)
                this.listCnt.Grid.DataBind();
        }

        /// <summary>
        /// Control state holds only pageId, which LoadControlState reads back from index 0.
        /// </summary>
        protected override object SaveControlState()
        {
            return new object[]
			{
                this.pageId
			};
        }

        protected override void LoadControlState(object savedState)
        {
            object[] values = (object[])savedState;
            this.pageId = (Guid)values[0];
        }

		protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.listCnt != null)
                this.listCnt.ShowMessage(string.Empty, MessageMode.None);
		}

		/// <summary>
		/// Returns 1 when the source has at least one item, otherwise 0; only the first item is
		/// used as the source page. Builds, in order: the data source, the templated list, the
		/// window manager with its preview window, and the hidden version field.
		/// </summary>
		protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
		{
			int count = 0;

			if (dataSource != null)
			{
				IEnumerator enumerator = dataSource.GetEnumerator();
				if (enumerator.MoveNext())
				{
					count = 1;
					this.sourcePage = (IPage)enumerator.Current;
				}
			}

            this.dataSource = new PageHistoryDataSource();
			this.dataSource.ID = "DataSource1";
			// At select time the view raises ObjectCreating, and this handler supplies sourcePage
			// as the object to read history from.
			this.dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(this.dataSource_ObjectCreating);

			this.Controls.Add(this.dataSource);

            this.listCnt = new ListContainer(this);
            // Template choice: an assigned ListTemplate wins, then ListTemplatePath, then the
            // configured page history template. A path is used only if its mapped file exists on
            // disk.
            if (this.listTemplate == null && this.Page != null)
            {
                string templatePath = this.ListTemplatePath;

                if (string.IsNullOrEmpty(templatePath))
                {
                    templatePath = ConfigHelper.Handler.PageHistoryTemplate;
                }

                if (!string.IsNullOrEmpty(templatePath) &&
                    System.IO.File.Exists(this.Page.MapPath(templatePath)))
                {
                    this.listTemplate = this.Page.LoadTemplate(templatePath);
                }
            }

            this.listTemplate.InstantiateIn(this.listCnt);

			GridView grid = this.listCnt.Grid;

			// The grid is bound through DataSourceID, so grid.DataBind makes the data source
			// select, which in turn calls dataSource_ObjectCreating. Rows are keyed by ID.
			grid.DataKeyNames = new string[] { "ID" };
		    grid.DataSourceID = this.dataSource.ID;
			grid.RowDataBound += new GridViewRowEventHandler(this.grid_RowDataBound);
            grid.RowCommand += new GridViewCommandEventHandler(grid_RowCommand);

			this.Controls.Add(this.listCnt);

            // The grid is bound here only during data binding and only when a source page was
            // found.
            if (dataBinding && this.sourcePage != null)
            {
                grid.DataBind();
            }

            // The window manager hosts one 800 by 600 preview window; ReloadOnShow reloads it each
            // time it is shown.
            this.winManager = new RadWindowManager();
            this.winManager.EnableEmbeddedSkins = false;
            this.winManager.Skin = "Sitefinity";
            this.winManager.ID = "winManager";
            this.winManager.VisibleOnPageLoad = false;
            this.winManager.ReloadOnShow = true;
            this.Controls.Add(this.winManager);

            this.preview = new RadWindow();
            this.preview.ID = "preview";
            this.preview.EnableEmbeddedSkins = false;
            this.preview.Skin = "Sitefinity";
            this.preview.Behaviors = WindowBehaviors.Minimize | WindowBehaviors.Close | WindowBehaviors.Maximize | WindowBehaviors.Reload;
            this.preview.Width = Unit.Pixel(800);
            this.preview.Height = Unit.Pixel(600);
            this.preview.Title = "Preview";
            this.winManager.Windows.Add(this.preview);

            // Client script writes the chosen version into this field, and RaisePostBackEvent
            // reads it back.
            this.versionHolder = new HiddenField();
            this.Controls.Add(this.versionHolder);

			return count;
		}

        /// <summary>
        /// Command names and arguments come from grid_RowDataBound; the argument is a version
        /// number as a string, and int.Parse throws FormatException for anything else. Any name
        /// starting with "Restore" is restored, with a fixed English message.
        /// </summary>
        void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName.StartsWith("Rollback"))
            {
                Rollback(int.Parse((string)e.CommandArgument));

                if (e.CommandName == "RollbackPage")
                   this.listCnt.ShowMessage(Res.PageRollbackMessage, MessageMode.None);
                else if (e.CommandName == "RollbackTemplate")
                   this.listCnt.ShowMessage(Res.TemplateRollbackMessage, MessageMode.None);
            }
            else if (e.CommandName.StartsWith("Restore"))
            {
                Restore(int.Parse((string)e.CommandArgument));

                this.listCnt.ShowMessage("The version has been successfully restored", MessageMode.None);
                
            }
        }

        private void grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                IStagedPage page = (IStagedPage)e.Row.DataItem;
                HyperLink preview = null;

                // On the first data row, every cell is searched for PreviewLink; -1 is stored if
                // none is found, so later rows skip all of the actions setup.
                if (actionsColIndex == -2)
                {
                    actionsColIndex = -1;
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        Control previewControl = e.Row.Cells[i].FindControl("PreviewLink");
                        if (previewControl != null)
                        {
                            actionsColIndex = i;
                            preview = (HyperLink)previewControl;
                            break;
                        }
                    }
                }

                if (actionsColIndex > -1)
                {
                    if (preview == null)
                        preview = (HyperLink)e.Row.Cells[actionsColIndex].FindControl("PreviewLink");


                    // Pages preview at their static URL without the leading "~", and templates at
                    // their HTML-encoded name plus the template extension. The result is then
                    // resolved and stripped of leading slashes.
                    string tplUrl = string.Empty;
                    if (page.Parent is ICmsPage)
                    {
                        tplUrl = ((ICmsPage)page.Parent).StaticUrl.TrimStart(new char[] { '~' });
                    }
                    else //- it is template
                    {
                        tplUrl = HttpUtility.HtmlEncode(page.Parent.Name) + UrlHelper.TemplateExtension;
                    }

                    tplUrl = UrlHelper.ResolveUrl(tplUrl).TrimStart(new char[] { '/' });

                    preview.NavigateUrl = string.Format("javascript:pageHistory.PreviewVersion('{0}','{1}')", HttpUtility.JavaScriptStringEncode(tplUrl).Replace("%", "\\u0025"), page.Version.ToString());

                    // Rollback button
                    IButtonControl rollback = e.Row.Cells[actionsColIndex].FindControl("RollbackButton") as IButtonControl;
                    // The button is hidden on the current version (its Version equals the
                    // parent's) or when the user lacks Delete on a CMS page. Templates skip the
                    // check here; Rollback demands EditTemplates when the button is used.
                    if (rollback != null)
                    {
                        bool hasPermissions = true;
                        if (page.Parent is ICmsPage)
                        {
                            PagePermission permissions = new PagePermission((ISecured)page.Parent);
                            hasPermissions = permissions.CheckDemand(CrudRights.Delete);

                        }

                        if (!hasPermissions || page.Version == page.Parent.Version)
                        {
                            ((Control)rollback).Visible = false;
                        }
                        else
                        {
                            rollback.CommandArgument = page.Version.ToString();

                            if (page.Parent is IPageTemplate)
                            {
                                rollback.CommandName = "RollbackTemplate";
                            }
                            else
                            {
                                rollback.CommandName = "RollbackPage";
                            }

                            ((IAttributeAccessor)rollback).SetAttribute("onclick", "return confirm('" + Res.AreYouSureRollback + "')");
                        }
                    }

                    // Restore button
                    IButtonControl restore = e.Row.Cells[actionsColIndex].FindControl("RestoreButton") as IButtonControl;
                    // Same rules as the rollback button, except that Modify rights are checked for
                    // CMS pages.
                    if (restore != null)
                    {
                        bool hasPermissions = true;
                        if (page.Parent is ICmsPage)
                        {
                            PagePermission permissions = new PagePermission((ISecured)page.Parent);
                            hasPermissions = permissions.CheckDemand(CrudRights.Modify);
                        }

                        if (!hasPermissions || page.Version == page.Parent.Version)
                        {
                            ((Control)restore).Visible = false;
                        }
                        else
                        {
                            restore.CommandArgument = page.Version.ToString();

                            if (page.Parent is IPageTemplate)
                            {
                                restore.CommandName = "RestoreTemplate";
                            }
                            else
                            {
                                restore.CommandName = "RestorePage";
                            }
                            ((IAttributeAccessor)restore).SetAttribute("onclick", "return confirm('Are you sure you want to restore this version')");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no source page, ObjectInstance stays null and the view returns an empty list.
        /// </summary>
        private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            if(this.EnsureDataSource())
                e.ObjectInstance = this.sourcePage;
        }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

            // Passes the client object the application path with a trailing slash, two query
            // parameter names, the hidden field ID, and postback references whose arguments
            // "Rollback" and "Restore" match RaisePostBackEvent.
            if (this.versionHolder != null)
            {
                string app = this.Page.Request.ApplicationPath;
                if (!app.EndsWith("/"))
                    app += "/";

                string script = string.Format("PageHistory.Create(\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\");",
                    app,//0
                    "cmspagemode",//1
                    "pageversion",//2
                    this.versionHolder.ClientID, //3
                    Page.ClientScript.GetPostBackEventReference(this, "Rollback"), //4
                    Page.ClientScript.GetPostBackEventReference(this, "Restore")  //5
                    );

                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "create", script, true);
                this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Resources.pagehistory.js");
            }
		}

        /// <summary>
        /// Demands Delete on a CMS page or the global EditTemplates right on a template; other page
        /// types get no demand. The requested version is then rolled back. Does nothing when there
        /// is no source page.
        /// </summary>
        private void Rollback(int version)
        {
            if (!EnsureDataSource())
                return;

            if (this.sourcePage is ICmsPage)
            {
                PagePermission p = new PagePermission((ISecured)this.sourcePage, CrudRights.Delete);
                p.Demand();
            }
            else if (this.sourcePage is IPageTemplate)
            {
                GlobalPermission p = new GlobalPermission(GlobalRights.EditTemplates);
                p.Demand();
            }

            IStagedPage page = this.sourcePage.GetVersion(version);
            page.Rollback();

            this.OnRollback(EventArgs.Empty);
        }

        /// <summary>
        /// Demands Modify on a CMS page or EditTemplates on a template, then checks out the
        /// requested version and checks the returned copy back in.
        /// </summary>
        private void Restore(int version)
        {
            if (!EnsureDataSource())
                return;

            IStagedPage page = null;

            if (this.sourcePage is ICmsPage)
            {
                PagePermission p = new PagePermission((ISecured)this.sourcePage, CrudRights.Modify);
                p.Demand();
            }
            else if (this.sourcePage is IPageTemplate)
            {
                GlobalPermission p = new GlobalPermission(GlobalRights.EditTemplates);
                p.Demand();                                
            }

            page = this.sourcePage.GetVersion(version);

            page = page.CheckOut();
            page.CheckIn();

            this.OnRestore(EventArgs.Empty);
        }

        /// <summary>
        /// Returns false when neither binding nor the parent provides a page, which makes Rollback
        /// and Restore return without acting.
        /// </summary>
        private bool EnsureDataSource()
        {
            if (this.sourcePage == null)
            {
                if (this.parent != null)
                    this.sourcePage = this.parent.GetSourcePage();

                if (this.sourcePage == null)
                    return false;
            }

            return true;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            // An empty hidden field means no version was chosen, and the postback is ignored.
            if (!string.IsNullOrEmpty(this.versionHolder.Value))
            {
                if (eventArgument.Equals("Rollback"))
                    this.Rollback(int.Parse(this.versionHolder.Value));
                if (eventArgument.Equals("Restore"))
                    this.Restore(int.Parse(this.versionHolder.Value));
            }
        }

		#endregion Public members

		#region Protected members

		/// <summary>
		/// Attached handlers replace the default action. Without any, the control rebinds itself to
		/// sourcePage, which through PerformDataBinding rebinds the grid.
		/// </summary>
		protected void OnRollback(EventArgs e)
		{
            if (this.rollback != null)
            {
                this.rollback(this, e);
            }
            else
            {
                base.DataSource = new object[] { this.sourcePage };
                base.DataBind();
            }
		}

        protected void OnRestore(EventArgs e)
        {
            if (this.restore != null)
            {
                this.restore(this, e);
            }
            else
            {
                base.DataSource = new object[] { this.sourcePage };
                base.DataBind();
            }
        }

        /// <summary>
        /// Both events use synchronized accessors that lock on this instance while changing the
        /// handler lists.
        /// </summary>
        public event EventHandler<EventArgs> RolledBack
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.rollback += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.rollback -= value;
            }
        }

        public event EventHandler<EventArgs> Restored
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.restore += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.restore -= value;
            }
        }
		#endregion Protected members

		#region Fields

		private EventHandler<EventArgs> rollback;
        private EventHandler<EventArgs> restore;
		private IPageSourceContainer parent;
		private ITemplate listTemplate;
		private ListContainer listCnt;
		private PageHistoryDataSource dataSource;
		private IPage sourcePage;
		private Guid pageId;
        private Telerik.Cms.CmsManager manager;
        private RadWindowManager winManager;
        private RadWindow preview;
        private HiddenField versionHolder;
            
		#endregion Fields

		#region Templates

		/// <summary>
		/// Naming container the list template is instantiated into. The grid (ID GridView1) and the
		/// multi view (ID PageHistoryMultiView) are each looked up by ID on first access and then
		/// cached.
		/// </summary>
		public class ListContainer : GenericContainer<PageHistory>
		{
			private GridView grid;
            private MultiView historyMultiView;

			public ListContainer(PageHistory owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Gets the grid view control that displays the contained items.
			/// </summary>
			public GridView Grid
			{
				get
				{
					if (this.grid == null)
						this.grid = this.FindRequiredControl<GridView>("GridView1");
					return this.grid;
				}
			}

			/// <summary>
			/// Gets the contained multi view control of the history list.
			/// </summary>
            public MultiView HistoryMultiView
			{
				get
				{
					if (this.historyMultiView == null)
                        this.historyMultiView = this.FindRequiredControl<MultiView>("PageHistoryMultiView");
					return this.historyMultiView;
				}
			}
		}

		#endregion
    }
}
