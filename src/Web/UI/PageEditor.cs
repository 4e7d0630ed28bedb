/*
 * Page management control, built on PageEditorBase, that ties together a site map panel, a title
 * bar, a language bar and a grid of pages. The site map panel is found on first use by the ID kept
 * in control state. Picking an item in the title pushes that ID back to the site map before
 * selecting the page. Insert and SetParent demand page rights before they change the mode or move
 * a page, and SetParent then re-selects the page so the title, owner line and language bar follow
 * it. Selecting the root resets the title and refreshes the pages grid.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.CompilerServices;
using Telerik.Cms;
using Telerik.Cms.Web;
using Telerik.Cms.Configuration;

using Nolics.Engine.Controls;
using Telerik.Security.Permissions;
using Telerik.Security;
using Telerik.Utilities;

using Telerik.Localization;
using Telerik.Cms.Resources;
using System.Web.UI.Design;
using Telerik.Web.UI;

namespace Telerik.Cms.Web.UI
{
	[ToolboxData("<{0}:PageEditor runat=server></{0}:PageEditor>")]
	public class PageEditor : PageEditorBase
	{
        private enum ViewMode
        {
            None = 0,
            Root = 1,
            Select = 2,
            New = 3
        }
        /// <summary>
        /// Backing delegate for the ItemChanged event. The accessors below add and remove handlers
        /// under a lock on this instance, and OnItemChanged invokes it when it is not null.
        /// </summary>
        private EventHandler itemChanged;
		/// <summary>
		/// Set in CreateRootGrid. ShowMessage sends messages through this grid, so messages shown
		/// before it exists are dropped.
		/// </summary>
		private ManagePagesGrid managePagesGrid;
		/// <summary>
		/// Round-tripped through control state by SaveControlState and LoadControlState, so it
		/// survives postbacks even when view state is disabled.
		/// </summary>
		private string siteMapPanelId;
		private SiteMapPanel siteMap;

	    /// <summary>
	    /// Created in InstantiateTitleControls. Insert, SetTitle and OnRootSelected all rebind it,
	    /// so they depend on the title controls having been instantiated first.
	    /// </summary>
	    protected PageTitle pageTitle;
        /// <summary>
        /// Span next to the title. SetTitle shows it with the owner text, and Insert and
        /// OnRootSelected hide it.
        /// </summary>
        private HtmlGenericControl ownerInfo;
        
        /// <summary>
        /// Null until InstantiateLanguageTools runs, which is why Select checks it before use.
        /// </summary>
        PageLanguagesBar langBar;

        /// <summary>
        /// These three overrides tell the base editor that workflow, history and permissions are
        /// available for pages; each returns true unconditionally.
        /// </summary>
        public override bool WorkflowSupported
        {
            get
            {
                return true;
            }
        }

        public override bool HistorySupported
        {
            get
            {
                return true;
            }
        }
        public override bool PermissionsSupported
        {
            get 
            {
                return true; 
            }
        }

		public string SiteMapPanelId
		{
			get
			{
				return this.siteMapPanelId;
			}

			set
			{
				this.siteMapPanelId = value;
			}
		}

		/// <summary>
		/// Resolved once and cached in siteMap. Throws InvalidOperationException when
		/// SiteMapPanelId is empty or when no control with that ID is found.
		/// </summary>
		public SiteMapPanel SiteMap
		{
			get
			{
				if (this.siteMap == null)
				{
					if (this.SiteMapPanelId.Length > 0)
					{
						// The cast requires the found control to be a SiteMapPanel; a control of
						// another type makes it throw InvalidCastException.
						this.siteMap = (SiteMapPanel)ControlHelper.FindControl(this, this.SiteMapPanelId);
						if (this.siteMap == null)
							throw new InvalidOperationException(String.Format("No SiteMapPanel found with ID = {0}.", this.SiteMapPanelId));
					}
					else
						throw new InvalidOperationException("The property 'SiteMapPanelId' was not set");
				}

				return this.siteMap;
			}
		}

        /// <summary>
        /// Guid.Empty means the site map has no selection, and in that case the root page is
        /// returned.
        /// </summary>
        private IPage GetSelectedSiteMapPage()
        {
            Guid id = this.SiteMap.SelectedPageID;
            if (id != Guid.Empty)
                return this.Manager.GetPage(id);

            return (IPage)this.Manager.GetRootPage();
        }

		/// <summary>
		/// Starts creating a new page under parentId, or under the root page when parentId is
		/// Guid.Empty. Create rights on that parent are demanded before anything changes, so a
		/// failed demand leaves the mode and title untouched.
		/// </summary>
		public void Insert(Guid parentId)
		{
            ISecured parent;

            if (parentId != Guid.Empty)
                parent = (ISecured)this.Manager.GetPage(parentId);
            else
                parent = this.Manager.GetRootPage();

            Telerik.Cms.Security.PagePermission p = new Telerik.Cms.Security.PagePermission(parent, CrudRights.Create);
            p.Demand();

			this.Mode = PageEditorMode.New;
            // Only a real page is bound into the title as its data source. For the root as parent,
            // the title's existing data source is left as it is.
            if (parent is ICmsPage)
            {
                pageTitle.DataSource = new object[] { parent };
                pageTitle.TextAlign = PageTitle.TextRender.Right;
            }
			pageTitle.Text = Messages.NewPage;
            pageTitle.DataBind();
            ownerInfo.Visible = false;

            this.Page.Title = Messages.NewPage + " - " + CmsHelper.ProductShortVersion;
                       
            // Hands over to the base editor's properties panel, which shows the form for the new
            // page.
            this.pageProps.Insert();
		}

		public void Select(Guid pageId, Guid parentId)
		{
			this.SetParent(pageId, parentId);
		}
		
		/// <summary>
		/// Moves pageId under parentId and then selects it; Guid.Empty leaves parent null, making
		/// it a top-level page. ChangeProperties on the page is demanded, and PageNameConstraint is
		/// enforced for the page's name under the target parent, before anything is saved.
		/// </summary>
		private void SetParent(Guid pageId, Guid parentId)
		{
			ICmsPage parent = null;
			ICmsPage page = (ICmsPage)this.Manager.GetPage(pageId, true);

            Telerik.Cms.Security.PagePermission pg = new Telerik.Cms.Security.PagePermission(page, Telerik.Cms.Security.PageRights.ChangeProperties);
            pg.Demand();

			Constraints.Enforce(new PageNameConstraint(parentId, ((IPage)page).Name));  

			if (parentId != Guid.Empty)
			{
				parent = (ICmsPage)this.Manager.GetPage(parentId, true);
			
				if (parent != null)
					this.Manager.SavePage(parent);
			}

			// The page is updated and saved only when its parent actually changes; it gets the
			// largest possible Ordinal before being attached to the new parent.
			if (page.Parent != parent)
			{
				page.Ordinal = Int32.MaxValue;
				page.Parent = parent;
				this.Manager.SavePage(page);
			}

            this.Select((IPage)page);
		}

		/// <summary>
		/// Ignores the message when the grid has not been created yet.
		/// </summary>
		protected override void ShowMessage(string message, MessageMode messageMode)
		{
			if (this.managePagesGrid != null)
                this.managePagesGrid.ShowMessage(message, messageMode);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Registering is what makes SaveControlState and LoadControlState run; without it
			// siteMapPanelId would be lost on postback.
			if (this.Page != null)
				this.Page.RegisterRequiresControlState(this);
		}

		protected override void LoadControlState(object savedState)
		{
			// Slot 0 holds the base state and slot 1 the site map panel ID. This layout must stay
			// in step with SaveControlState.
			object[] savedValues = (object[])savedState;
			base.LoadControlState(savedValues[0]);
			this.siteMapPanelId = (string)savedValues[1];
		}

		protected override object SaveControlState()
		{
			return new object[]
			{
				base.SaveControlState(),
				this.siteMapPanelId
			};
		}

		/// <summary>
		/// Also refreshes the site map, so the tree reflects changes made in the editor.
		/// </summary>
		public override void Refresh() {
			base.Refresh();
            this.SiteMap.Refresh();		
        }

        protected override HyperLink CreateRootLink()
        {
            return new HyperLink() { CssClass = "rootURL", NavigateUrl = UrlHelper.LowerAdminPath + "pages.aspx", Text = "Go to all pages" };
        }

        /// <summary>
        /// Wraps the language bar in a div with class pageLangs and keeps a reference to it so
        /// Select can sync it to the current page.
        /// </summary>
        protected override Control InstantiateLanguageTools(Control container)
        {
            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes.Add("class", "pageLangs");

            langBar = new PageLanguagesBar();

            langBar.LanguageSelected += new EventHandler<LanguageSelectedEventArgs>(langBar_LanguageSelected);            
            div.Controls.Add(langBar);

            container.Controls.Add(div);

            return div;
        }
        
        /// <summary>
        /// Both "select" and "add" trigger a full refresh of the editor and site map; any other
        /// command name is ignored.
        /// </summary>
        void langBar_LanguageSelected(object sender, LanguageSelectedEventArgs e)
        {
            if (e.CommandName.Equals("select"))
            {
                this.Refresh();
            }
            else if (e.CommandName.Equals("add"))
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Runs the base selection, then points the language bar at the page. The cast means the
        /// page must be an ICmsPage whenever the bar exists.
        /// </summary>
        public override void Select(IPage page)
        {
            base.Select(page);

            if (this.langBar != null)
            {
                this.langBar.Select((ICmsPage)page);
            }
        }

        protected override IRootPage CreateRootPage() 
        {
            return this.Manager.GetRootPage();
        }

        protected override bool CheckViewPermission(IPage page)
        {
            return CheckPermission(page, CrudRights.View);
        }

        protected override bool CheckModifyPermission(IPage page)
        {
            return CheckPermission(page, CrudRights.Modify);
        }

        /// <summary>
        /// Uses CheckDemand and returns its result as a bool, whereas Insert and SetParent call
        /// Demand.
        /// </summary>
        private bool CheckPermission(IPage page, int rights)
        {
            Telerik.Cms.Security.PagePermission pp = new Telerik.Cms.Security.PagePermission((ISecured)page, rights);
            return pp.CheckDemand();
        }

        /// <summary>
        /// Binds the page into the title and fills the owner line by formatting
        /// Messages.PageOwnerInfo with the page owner as argument {0}.
        /// </summary>
        protected override void SetTitle(IPage page, string titleText) 
        { 
            this.pageTitle.Text = titleText;
            this.pageTitle.DataSource = new object[] { page };
            this.pageTitle.DataBind();
            this.ownerInfo.Visible = true;
            this.ownerInfo.InnerHtml = string.Format(Messages.PageOwnerInfo, ((ICmsPage)page).Owner);
        }
        
        /// <summary>
        /// Builds the title area: the PageTitle, whose selection change is routed to
        /// title_SelectedItemChanged, followed by the owner span, both inside a div with class
        /// ControlPanelTitle.
        /// </summary>
        protected override void InstantiateTitleControls(Control container)
        {
            HtmlGenericControl titleContainer = new HtmlGenericControl("div");
            titleContainer.Attributes.Add("class", "ControlPanelTitle");

            this.pageTitle = new PageTitle();
            this.pageTitle.TextAlign = PageTitle.TextRender.Right;
            this.pageTitle.Text = Messages.CreateOrSelect;
            this.pageTitle.SelectedItemChanged += new EventHandler<EventArgs>(title_SelectedItemChanged);
            
            titleContainer.Controls.Add(this.pageTitle);
            

            this.ownerInfo = new HtmlGenericControl("span");
            this.ownerInfo.Attributes.Add("class", "pageOwner");
            titleContainer.Controls.Add(this.ownerInfo);

            container.Controls.Add(titleContainer);
        }

        /// <summary>
        /// Resets the UI for the root: renames the first tab, clears the title's data source, hides
        /// the owner line, points the permissions view at the root when it exists, and refreshes
        /// the pages grid.
        /// </summary>
        protected override void OnRootSelected(PageSelectedEventArgs args)
        {
            base.OnRootSelected(args);
            IRootPage rootPage = (IRootPage)args.Page;
            
            this.tabStrip.Tabs[0].Text = Messages.AllPages;

            this.pageTitle.DataSource = null;
            this.pageTitle.Text = Messages.CreateOrSelect;
            this.pageTitle.DataBind();
            ownerInfo.Visible = false;
            
            if (this.permView != null)
                this.permView.Select(rootPage);

            ((ManagePagesGrid)this.rootGrid).Refresh();
        }

        /// <summary>
        /// The grid starts hidden and is added to the container given by the base editor.
        /// </summary>
        protected override Control CreateRootGrid(Control container)
		{
            base.CreateRootGrid(container);
            this.managePagesGrid = new ManagePagesGrid(this);
			
			this.managePagesGrid.Visible = false;
			container.Controls.Add(this.managePagesGrid);
			// Built now, in whichever mode a request starts, so that its controls register their
			// control state in the same order on every request (Mono hands it out by that order).
			this.managePagesGrid.FindControl("GridView1");
			return this.managePagesGrid;
		}

        protected override string GetRollbackMessage()
        {
            return Messages.PageRollbackMessage;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        /// <summary>
        /// Only ExternalUrl pages count as external.
        /// </summary>
        protected override bool IsExternal(IPage page)
        {
            if (((ICmsPage)page).PageType == CmsPageType.ExternalUrl)
                return true;

            return false;
        }

        /// <summary>
        /// The site map selection is updated first, so it matches the page that Select then shows.
        /// </summary>
        private void title_SelectedItemChanged(object sender, EventArgs e)
        {
            this.SiteMap.SelectedPageID = this.pageTitle.SelectedItem;
            this.Select(this.pageTitle.SelectedItem);
        }

        private void OnItemChanged(EventArgs e)
		{
			if (this.itemChanged != null)
				this.itemChanged(this, e);
		}

		/// <summary>
		/// The synchronized accessors lock on this instance while changing the handler list.
		/// </summary>
		public event EventHandler ItemChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.itemChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.itemChanged -= value;
			}
		}
	}

	public class PageSelectingEventArgs : EventArgs
	{
		private IPage page;
		private bool canceled;

		public PageSelectingEventArgs() 
		{
		
		}

		public PageSelectingEventArgs(IPage page) 
		{
			this.page = page;
		}

		public IPage Page
		{
			get
			{
				return page;
			}
			set
			{
				page = value;
			}
		}

		public bool Canceled
		{
			get
			{
				return canceled;
			}
			set
			{
				canceled = value;
			}			
		}		
	}

	public class PageSelectedEventArgs : EventArgs
	{
		private IPage page;

		public PageSelectedEventArgs() 
		{
		
		}

		public PageSelectedEventArgs(IPage page) 
		{
			this.page = page;
		}

		public IPage Page
		{
			get
			{
				return page;
			}
			set
			{
				page = value;
			}
		}		
	}

	public class ChangeModeEventArgs : EventArgs
	{
		private PageEditorMode newMode;
		private PageEditorMode oldMode;

		public ChangeModeEventArgs() 
		{
		
		}

		public ChangeModeEventArgs(PageEditorMode newMode, PageEditorMode oldMode) 
		{
			this.newMode = newMode;
			this.oldMode = oldMode;
		}

		public PageEditorMode NewMode
		{
			get
			{
				return newMode;
			}
			set
			{
				newMode = value;
			}
		}

		public PageEditorMode OldMode
		{
			get
			{
				return oldMode;
			}
			set
			{
				oldMode = value;
			}
		}		
	}
}
