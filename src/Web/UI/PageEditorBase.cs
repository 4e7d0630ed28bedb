using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;

using Telerik.Cms;
using Telerik.Cms.Configuration;
using Telerik.Cms.Exceptions;
using Telerik.Cms.Resources;
using Telerik.Cms.Web;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Web.UI;
using Telerik.Workflow;
using Telerik.Cms.Security;
using Telerik.Localization;

using t = System.Threading.Thread;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Represents the base class for page editors logic.
    /// </summary>
    public abstract class PageEditorBase : CompositeControl, IPageSourceContainer
    {
        #region Private field
        private Guid pageId = Guid.Empty;
        /// <summary>
        /// Gets or sets the client-side function called when a tab is being selected.
        /// </summary>
        [Themeable(false)]
        [Category("Client-side")]
        [DefaultValue("")]
        [WebSysDescription("OnClientTabSelected")]
        public virtual string OnClientTabSelected
        {
            get
            {
                object obj = ViewState["OnClientTabSelected"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return String.Empty;
            }
            set
            {
                ViewState["OnClientTabSelected"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the client-side function called when the tab strip is loaded.
        /// </summary>
        [Themeable(false)]
        [Category("Client-side")]
        [WebSysDescription("OnClientTabstripLoaded")]
        [DefaultValue("")]
        public virtual string OnClientTabstripLoaded
        {
            get
            {
                object obj = ViewState["OnClientTabstripLoaded"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return String.Empty;
            }
            set
            {
                ViewState["OnClientTabstripLoaded"] = value;
            }
        }

        /// <summary>
        /// Represents the ID of the currently selected page.
        /// </summary>
        public Guid SelectedPageId
        {
            get { return this.pageId; }
        }

        #endregion

        #region UI Properties

        /// <summary>
        /// Gets a value indicating whether the page editor supports workflow.
        /// </summary>
        /// <remarks>
        /// When overriden in the derived class,
        /// returns a value indicating whether the page editor supports workflow.
        /// </remarks>
        public virtual bool WorkflowSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the page editor supports page history.
        /// </summary>
        public virtual bool HistorySupported
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the page editor supports permisions.
        /// </summary>
        public virtual bool PermissionsSupported
        {
            get { return false; }
        }

        #endregion

        #region Mode Handling

        // None until a first selection, so that it runs the Mode setter and shows that mode's views.
        protected PageEditorMode modeImpl = PageEditorMode.None;

        /// <summary>
        /// Represents the mode in which the page editor is working.
        /// Navigation-only mode or edit properties mode.
        /// </summary>
        public PageEditorMode Mode
        {
            get
            {
                return this.modeImpl;
            }
            set
            {
                if (this.modeImpl != value)
                {
                    //Clearing the controls by setting ChildControlCreated to false
                    //to avoid control nesting when previous mode is Root.
                    if (this.modeImpl == PageEditorMode.Root)
                    {
                        this.ReleaseControlState(this);
                        this.ChildControlsCreated = false;
                    }

                    ChangeModeEventArgs args = new ChangeModeEventArgs( );
                    args.OldMode = this.modeImpl;
                    args.NewMode = value;
                    // The new mode is stored before the event fires and before EnsureChildControls
                    // runs.
                    this.modeImpl = value;
                    this.OnModeChanged(args);
                    
                    EnsureChildControls();

                    {
                        // Each mode starts from the same baseline: tabs and multipage
                        // shown, lock and status panels and language tools hidden. DataBindPage
                        // shows the status panels again once a page is bound.
                        this.mainContainer.Visible = true;
                        tabStrip.Visible = true;
                        multiPage.Visible = true;
                        this.lockStatus.Visible = false;
                        this.pageStatus.Visible = false;
                        if (this.langTools != null)
                            this.langTools.Visible = false;
                    }
                    switch (this.modeImpl)
                    {
                        case PageEditorMode.Root:
                            if (this.linkToRoot != null)
                                this.linkToRoot.Visible = false;
                            if (this.propertiesTab != null)
                            {
                                this.propertiesTab.Enabled = false;
                                this.propertiesTab.Style["display"] = "none";
                            }
                            if (this.historyTab != null)
                            {
                                this.historyTab.Enabled = false;
                                this.historyTab.Style["display"] = "none";
                            }
                            this.pageViewer.Visible = false;
                            if (this.rootGrid != null)
                                this.rootGrid.Visible = true;
                            break;
                        case PageEditorMode.New:
                            // A new language version is edited on the properties tab only, so the
                            // strip is hidden and the multipage is pointed straight at that tab's
                            // view.
                            tabStrip.Visible = false;
                            if (this.linkToRoot != null)
                                this.linkToRoot.Visible = true;
                            if (this.propertiesTab != null)
                                this.multiPage.SelectedIndex = this.propertiesTab.Index;
                            break;
                        case PageEditorMode.Select:
                            if (this.linkToRoot != null)
                                this.linkToRoot.Visible = true;
                            this.pageViewer.Visible = true;
                            if (this.rootGrid != null)
                                this.rootGrid.Visible = false;
                            
                            if (this.propertiesTab != null)
                            {
                                this.propertiesTab.Enabled = true;
                                this.propertiesTab.Style["display"] = "block";
                            }

                            if (this.historyTab != null)
                            {
                                this.historyTab.Enabled = true;
                                this.historyTab.Style["display"] = "block";
                            }
                            if (this.langTools != null)
                                this.langTools.Visible = true;
                            break;
                    }
                    // Tabs are enabled or hidden per mode, so the current selection may now point
                    // at a tab that cannot be used.
                    this.ValidateSelectedTab();
                }
            }
        }

        private void ValidateSelectedTab()
        {
            if (this.tabStrip.Visible)
            {
                // This indexes by SelectedIndex directly. A strip with no selection (-1) or an
                // out-of-range index is not guarded here.
                RadTab slTab = this.tabStrip.Tabs[this.tabStrip.SelectedIndex];
                if (slTab == null || !slTab.Visible || !slTab.Enabled)
                    this.tabStrip.SelectedIndex = 0;
                // The strip and the multipage are kept on the same index because each tab is
                // created together with its page view in the same order.
                this.multiPage.SelectedIndex = this.tabStrip.SelectedIndex;
            }
        }

        internal void SetPropertiesTab()
        {
            // Only Select mode shows the properties tab as a selectable tab. In New mode the
            // multipage is already set by the Mode setter.
            if (this.modeImpl == PageEditorMode.Select)
            {
                // This needs propertiesTab, built with the child controls.
                this.tabStrip.SelectedIndex = this.propertiesTab.Index;
                this.multiPage.SelectedIndex = this.tabStrip.SelectedIndex;
            }
        }

        #endregion

        #region Page Handling

        /// <summary>
        /// When overriden in the derived class
        /// returns an IRootPage instance representing the root page.
        /// </summary>
        /// <returns></returns>
        protected virtual IRootPage CreateRootPage()
        {
            return null;
        }

        /// <summary>
        /// Manager used by the page editor for retrieving and saving pages.
        /// </summary>
        public CmsManager Manager
        {
            get
            {
                if (this.manager == null)
                    this.manager = new CmsManager();

                return this.manager;
            }
        }

        private CmsManager manager;

        /// <summary>
        /// Returns the IPage instance, that the page editor is currently editing
        /// </summary>
        /// <returns>
        /// When Root ID is assigned, it returns an instance representing the root page.
        /// </returns>
        public virtual IPage GetSourcePage()
        {
            if (this.sourcePage == null)
            {
                // An empty pageId means the root page. The result is cached in sourcePage until
                // Select or SelectRoot replaces it.
                if (this.pageId != Guid.Empty)
                    this.sourcePage = this.Manager.GetPage(this.pageId, true);
                else
                    this.sourcePage = this.Manager.GetRootPage();

            }
            return this.sourcePage;
        }

        IPage sourcePage;

        /// <summary>
        /// Selects a page. The page editor will later retrieve this page
        /// using the GetSourcePage method.
        /// </summary>
        /// <param name="pageId">The ID of the page to select.</param>
        public virtual void Select(Guid pageId)
        {
            // Guid.Empty is treated as selecting the root, not as a missing page. Any other id
            // that does not resolve throws.
            if (pageId != Guid.Empty)
            {
                IPage page = this.Manager.GetPage(pageId, true);
                if (page == null)
                    throw new PageNotExistException(pageId);

                this.Select(page);
            }
            else
            {
                this.SelectRoot();
            }
        }

        /// <summary>
        /// Selects a page. The page editor will later retrieve this page
        /// using the GetSourcePage method.
        /// </summary>
        /// <param name="page">The page object to select.</param>
        public virtual void Select(IPage page)
        {
            PageSelectingEventArgs args = new PageSelectingEventArgs(page);
            this.OnPageSelecting(args);
            // A cancelled selection leaves the current page, id and mode unchanged.
            if (args.Canceled)
                return;

            this.sourcePage = page;
            // pageId is kept in control state, so a later request can reload this page after
            // sourcePage is lost.
            this.pageId = page.ID;

            this.DataBindPage();

            this.OnPageSelected(new PageSelectedEventArgs(page));
        }

        /// <summary>
        /// Selects the root page. The page editor will later retrieve this page
        /// using the GetSourcePage method.
        /// </summary>
        public virtual void SelectRoot()
        {
            // Clearing the cache makes GetSourcePage fetch the root page on its next call.
            this.sourcePage = null;
            this.pageId = Guid.Empty;

            this.Mode = PageEditorMode.Root;

            OnRootSelected(new PageSelectedEventArgs(this.Manager.GetRootPage()));
        }

        /// <summary>
        /// Refreshes the page currently selected in the page editor.
        /// </summary>
        public virtual void Refresh()
        {
            // This reloads by id, so a page deleted meanwhile throws PageNotExistException. An
            // empty id switches the editor to Root mode.
            this.Select(this.pageId);
        }

        /// <summary>
        /// When overriden in the derived class,
        /// checks whether the prodived page is viewable by the current user. 
        /// </summary>
        /// <param name="page">The page to check.</param>
        /// <returns>True if the current user can view the page. False if not.</returns>
        protected virtual bool CheckViewPermission(IPage page)
        {
            return true;
        }

        /// <summary>
        /// When overriden in the derived class,
        /// checks whether the prodived page is modifiable by the current user. 
        /// </summary>
        /// <param name="page">The page to check.</param>
        /// <returns>True if the current user can modify the page. False if not.</returns>
        protected virtual bool CheckModifyPermission(IPage page)
        {
            return true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises <see cref="PageEditorBase.PageSelecting"/> event.
        /// </summary>
        /// <param name="args">The argurments used by the event.</param>
        protected virtual void OnPageSelecting(PageSelectingEventArgs args)
        {
            if (this.PageSelecting != null)
                this.PageSelecting(this, args);
        }

        /// <summary>
        /// Raises <see cref="PageEditorBase.PageSelected"/> event.
        /// </summary>
        /// <param name="args">The argurments used by the event.</param>
        protected virtual void OnPageSelected( PageSelectedEventArgs args )
        {
            if( this.PageSelected != null )
                this.PageSelected( this, args );
        }

        /// <summary>
        /// Raises <see cref="PageEditorBase.RootSelected"/> event.
        /// </summary>
        /// <param name="args">The argurments used by the event.</param>
        protected virtual void OnRootSelected(PageSelectedEventArgs args)
        {
            if (this.RootSelected != null)
                this.RootSelected(this, args);
        }

        /// <summary>
        /// Raises <see cref="PageEditorBase.ModeChanged"/> event.
        /// </summary>
        /// <param name="args">The argurments used by the event.</param>
        protected virtual void OnModeChanged( ChangeModeEventArgs args )
        {
            if( this.ModeChanged != null )
                this.ModeChanged( this, args );
        }

        #endregion

        #region Controls

        protected PlaceHolder mainContainer;

        /// <summary>
        /// When overriden in the derived class,
        /// creates a grid with the root items and adds it to the container.
        /// </summary>
        /// <param name="container">The container that will replace the root grid.</param>
        /// <returns></returns>
        protected virtual Control CreateRootGrid(Control container)
        {
            return null;
        }

        protected RadTabStrip tabStrip;
        protected RadMultiPage multiPage;

        protected PageProperties pageProps;
        protected PagePermissionsPanel permView;
        protected PageHistory history;

        protected PageViewer pageViewer;
        protected Control rootGrid;
        protected HtmlGenericControl lockStatus;
        protected HtmlGenericControl pageStatus;
        protected HtmlGenericControl titlePanel;
        protected Control langTools;
        protected HyperLink editPage;
        protected HtmlGenericControl toolsDiv;
        protected HyperLink linkToRoot;

        private MessageControl messageControl;

        private RadTab viewTab;
        private RadTab propertiesTab;
        private RadTab permissionsTab;
        private RadTab historyTab;

        #endregion

        #region Message handling

        private string message;
        private MessageMode messageMode;

        /// <summary>
        /// Called when page editor's message is raised.
        /// </summary>
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Called when a page is about to be selected.
        /// </summary>
        public event EventHandler<PageSelectingEventArgs> PageSelecting;

        /// <summary>
        /// Called when a page is selected by the page editor.
        /// </summary>
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>
        /// Called when the root page is selected by the page editor.
        /// </summary>
        public event EventHandler<PageSelectedEventArgs> RootSelected;

        /// <summary>
        /// Called when the page editor is switching modes.
        /// </summary>
        public event EventHandler<ChangeModeEventArgs> ModeChanged;

        /// <summary>
        /// When overriden in the derived class, raises the Message event of the page editor.
        /// </summary>
        /// <param name="e">he argurments used by the event.</param>
        protected virtual void OnMessage(MessageEventArgs e)
        {
            // The Message event replaces the built-in message control. When any handler is
            // attached, ShowMessage is not called.
            if (this.Message != null)
                this.Message(this, e);
            else
                this.ShowMessage(e.Message, e.Mode);
        }

        protected virtual string GetRollbackMessage()
        {
            return string.Empty;
        }

        protected virtual void ShowMessage(string message, MessageMode mode)
        {
            if (this.messageControl != null)
            {
                this.messageControl.Message = message;
                this.messageControl.Mode = mode;
            }
        }

        /// <summary>
        /// When overriden in the derived class,
        /// checks whether the specified page is an external page.
        /// </summary>
        /// <returns>Always false.</returns>
        protected virtual bool IsExternal(IPage page)
        {
            return false;
        }
        #endregion

        #region Data handling

        private void DataBindPage()
        {
            this.EnsureChildControls();
            IPage sourcePage = this.sourcePage;
            // Without view rights the editor falls back to the root listing with an error message,
            // and no page data is bound.
            if (!this.CheckViewPermission(sourcePage))
            {
                this.Mode = PageEditorMode.Root;
                EnsureChildControls();
                OnMessage(new MessageEventArgs(Messages.PageAccessDenied, MessageMode.Error));
                return;
            }

            ICmsPage cmsPage = sourcePage as ICmsPage;
            // A CMS page without a version in the current UI culture opens in New mode to create
            // that version. Tabs, lock and history are skipped.
            if (cmsPage != null && !cmsPage.HasCurrentLanguageVersion)
            {
                this.Mode = PageEditorMode.New;

                pageProps.AddLanguageVersion(sourcePage, System.Globalization.CultureInfo.CurrentUICulture);

                this.SetTitle(sourcePage, null);
                return;
            }
            this.Mode = PageEditorMode.Select;
            // The history control binds to a one-element array holding only the current page.
            IPage[] pages = new IPage[] { sourcePage };

            this.SetTitle(sourcePage, null);
           
            // The first tab's text is reset on every bind, which undoes any label set while in
            // another mode.
            this.tabStrip.Tabs[0].Text = Messages.View;
            this.pageViewer.Select(sourcePage, this.CheckModifyPermission(sourcePage));

            this.pageProps.Select(sourcePage);

            bool locked = false;
            if (sourcePage.Staged != null)
                locked = sourcePage.Staged.Locked && !Telerik.Security.UserManager.GetCurrentUserName().Equals(sourcePage.Staged.Modifier, StringComparison.OrdinalIgnoreCase);

            if (locked)
            {
                string message = string.Format(Messages.PageStatus_Locked, sourcePage.Staged.Modifier);

                // When localization persistence is not None, the multilingual wording of the
                // lock message is used.
                if (LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None)
                    message = string.Format(Messages.PageStatus_LockedML, sourcePage.Staged.Modifier);

                ((ITextControl)this.lockStatus.Controls[0]).Text = message;

                // Only unrestricted users get the Save and Cancel links, at indexes 1 and 2, to
                // force-check-in or discard another user's edit.
                if (SecurityManager.IsCurrentUserUnrestricted())
                {
                    Control btn = this.lockStatus.Controls[1];
                    btn.Visible = true;

                    btn = this.lockStatus.Controls[2];
                    btn.Visible = true;
                }
                else
                {
                    this.lockStatus.Controls[1].Visible = false;
                    this.lockStatus.Controls[2].Visible = false;
                }
            }
            this.lockStatus.Visible = locked;
            
            this.pageViewer.EditPageLink.Enabled = !locked;
            // A page template whose master page file is missing under ~/App_Master cannot be
            // edited, so its edit link is disabled.
            if ((sourcePage is IPageTemplate) && !File.Exists(HttpContext.Current.Server.MapPath("~/App_Master/" + sourcePage.MasterPage)))
            {
                this.pageViewer.EditPageLink.Enabled = false;
            }

            // Approval status is shown only for unlocked pages. Otherwise the lock message takes
            // its place.
            if (!locked)
            {
                this.pageStatus.InnerHtml = string.Empty;
                ApprovalStatus approvalStatus = this.pageViewer.SetWorkflow(sourcePage);
                if (approvalStatus != ApprovalStatus.None)
                {
                    string approvalStatusString = approvalStatus.ToString();

                    string messageName = "ApprovalStatus_";

                    if (LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None)
                        messageName = "ApprovalStatusML_";

                    // The resource key is the prefix plus the enum name, for example
                    // "ApprovalStatus_" + "Published". A missing resource falls back to the bare
                    // enum name.
                    string message = Messages.ResourceManager.GetString(messageName + approvalStatusString);
                    this.pageStatus.InnerHtml = string.IsNullOrEmpty(message) ? approvalStatusString : message;
                }
                this.pageStatus.Visible = !string.IsNullOrEmpty(this.pageStatus.InnerHtml);
            }

            if (this.history != null)
            {
                this.history.DataSource = pages;

                this.history.DataBind();
                // View 1 of the history multiview is used for external pages, and view 0 for all
                // others.
                if (this.IsExternal(sourcePage))
                    this.history.HistoryMultiView.ActiveViewIndex = 1;
                else
                    this.history.HistoryMultiView.ActiveViewIndex = 0;
            }

            if (this.permView != null)
                this.permView.Select((ISecured)sourcePage);

            this.Page.Title = string.Format("[{0}] - {1}", sourcePage.Name, CmsHelper.ProductShortVersion);
        }

        #endregion

        #region Control Renderred Properties

        /// <summary>
        /// Empty overrides stop CompositeControl from emitting its wrapping span, so only the
        /// children are rendered.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)   {    }
        public override void RenderEndTag(HtmlTextWriter writer)     {    }

        #endregion

        #region Event handling

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
                this.Page.RegisterRequiresControlState(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.message = string.Empty;
            this.messageMode = MessageMode.Info;
        }

        #endregion

        #region PageStateHandling

        protected override void LoadControlState(object savedState)
        {
            object[] controlState = (object[])savedState;
            // Element order must match SaveControlState: index 0 is the page id and index 1 is the
            // mode.
            this.pageId = (System.Guid)(controlState[0]);
            // This writes the field directly and does not go through the Mode setter, so no
            // mode-change event fires and no controls are toggled on postback.
            this.modeImpl = (PageEditorMode)controlState[1];
        }

        protected override object SaveControlState()
        {
            object[] controlState = new object[2];
            controlState[0] = this.pageId;
            controlState[1] = this.modeImpl;

            return controlState;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs creating of Title containers (e.g. createing titlePanel control).
        /// </summary>
        protected virtual void InstantiateTitleControls(Control container)
        {
            this.titlePanel = new HtmlGenericControl("div");
            this.titlePanel.Attributes.Add("class", "ControlPanelTitle");

            container.Controls.Add(this.titlePanel);
        }

        protected virtual void SetTitle(IPage page, string titleText)
        {
            if (this.titlePanel != null)
            {
                // titleText is formatted into HTML without encoding, and a null value gives an
                // empty h1.
                this.titlePanel.InnerHtml = string.Format("<h1>{0}</h1>", titleText);
            }
        }

        /// <summary>
        /// Perfroms creating of Information status container.
        /// </summary>
        protected virtual void InstantiateLockStatusControls(Control container)
        {
            this.lockStatus = new HtmlGenericControl("p");
            this.lockStatus.Attributes.Add("class", "locked");
            container.Controls.Add(this.lockStatus);

            Literal status = new Literal();
            this.lockStatus.Controls.Add(status);

            // Both buttons share one handler and are told apart by CommandName. The order Literal,
            // Save, Cancel is what DataBindPage indexes by.
            LinkButton btn = new LinkButton();
            btn.CommandName = "Save";
            btn.Command += new CommandEventHandler(UnlockBtn_Command);
            this.lockStatus.Controls.Add(btn);
            HtmlGenericControl strong = new HtmlGenericControl("strong");
            strong.InnerText = Messages.PageUnlockSave;
            btn.Controls.Add(strong);

            LinkButton btn1 = new LinkButton();
            btn1.CommandName = "Cancel";
            btn1.Command += new CommandEventHandler(UnlockBtn_Command);
            this.lockStatus.Controls.Add(btn1);
            strong = new HtmlGenericControl("strong");
            strong.InnerText = Messages.PageUnlockCancel;
            btn1.Controls.Add(strong);
        }

        /// <summary>
        /// Method perform creating and setting of page editor's Page status panel controls.
        /// Panel which displays Page in workflow status.
        /// </summary>
        protected virtual void InstantiatePageStatusControls(Control container)
        {
            this.pageStatus = new HtmlGenericControl("p");
            this.pageStatus.Attributes.Add("class", "pageStatus");

            container.Controls.Add(this.pageStatus);
        }

        /// <summary>
        /// Method perform creating of control that is used to perform all language operations.
        /// </summary>
        protected virtual Control InstantiateLanguageTools(Control container)
        {
            return null;
        }

        /// <summary>
        /// Method perform creating all tabs structure for Page Editor's View container.
        /// </summary>
        protected virtual RadTab CreateViewTab(RadTabStrip tabStrip)
        {
            RadTab tab = new RadTab(Messages.View);
            tabStrip.Tabs.Add(tab);
            RadPageView pageView = new RadPageView();
            // Each tab method adds its page view at the same time as its tab, which keeps tab and
            // view indexes in step.
            tabStrip.MultiPage.PageViews.Add(pageView);
            pageView.CssClass = "workArea";

            this.pageViewer = new PageViewer(this);
            pageViewer.ID = "pageViewer";
            pageView.Controls.Add(this.pageViewer);            
            // The viewer starts shown in Select mode, hidden otherwise; Root mode shows the root grid in
            // this same page view.
            pageViewer.Visible = this.modeImpl == PageEditorMode.Select;

            this.rootGrid = this.CreateRootGrid(pageView);
            if (this.rootGrid != null)
                this.rootGrid.Visible = false;

            return tab;
        }

        /// <summary>
        /// Method perform creating all tabs structure for Page Editor's Propeties container.
        /// </summary>
        protected virtual RadTab CreatePropertiesTab(RadTabStrip tabStrip)
        {
            RadTab tab = new RadTab(Messages.Properties);
            tabStrip.Tabs.Add(tab);
            RadPageView pageView = new RadPageView();
            tabStrip.MultiPage.PageViews.Add(pageView);

            this.pageProps = new PageProperties(this);
            this.pageProps.Updated += new EventHandler<EventArgs>(pageProps_Updated);
            pageView.Controls.Add(this.pageProps);

            return tab;
        }

        /// <summary>
        /// Method perform creating all tabs structure for Page Editor's Permissions container.
        /// </summary>
        protected virtual RadTab CreatePermissionsTab(RadTabStrip tabStrip)
        {
            RadTab tab = new RadTab(Messages.Permissions);
            tabStrip.Tabs.Add(tab);
            RadPageView pageView = new RadPageView();
            tabStrip.MultiPage.PageViews.Add(pageView);

            this.permView = new PagePermissionsPanel(this);
            pageView.Controls.Add(this.permView);

            return tab;
        }

        /// <summary>
        /// Method perform creating all tabs structure for Page Editor's History container.
        /// </summary>
        protected virtual RadTab CreateHistoryTab(RadTabStrip tabStrip)
        {
            RadTab tab = new RadTab(Messages.History);
            tabStrip.Tabs.Add(tab);
            RadPageView pageView = new RadPageView();
            tabStrip.MultiPage.PageViews.Add(pageView);

            this.history = new PageHistory( this );
            this.history.ID = "history";
            this.history.RolledBack += new EventHandler<EventArgs>(history_RolledBack);
            pageView.Controls.Add(this.history);

            return tab;
        }

        protected virtual HyperLink CreateRootLink()
        {
            return null;
        }

        private void history_RolledBack(object sender, EventArgs e)
        {
            // The page is reloaded so every tab reflects the restored version before the rollback
            // note is added.
            this.Select(this.pageId);
            string message = GetRollbackMessage();
            if (this.pageStatus.Visible && !string.IsNullOrEmpty(message))
                this.pageStatus.InnerHtml = message + " " + this.pageStatus.InnerHtml;
        }

        /// <summary>
        /// Default creation of page editor's View container.
        /// </summary>
        protected virtual void CreateDefaultViewControls()
        {
            this.mainContainer = new PlaceHolder();
            this.Controls.Add(this.mainContainer);

            this.InstantiateTitleControls(this.mainContainer);

            this.toolsDiv = new HtmlGenericControl("div");
            this.toolsDiv.ID = "tools";
            this.toolsDiv.Attributes.Add("class", "ToolsAll clearfix");

            this.mainContainer.Controls.Add(this.toolsDiv);

            this.messageControl = new MessageControl();
            this.toolsDiv.Controls.Add(this.messageControl);

            if (LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None)
            {
                this.langTools = this.InstantiateLanguageTools(this.toolsDiv);
            }

            this.InstantiateLockStatusControls(this.toolsDiv);
            this.InstantiatePageStatusControls(this.toolsDiv);

            this.linkToRoot = this.CreateRootLink();
            if (this.linkToRoot != null)
            {
                this.toolsDiv.Controls.Add(this.linkToRoot);
            }

            this.tabStrip = new RadTabStrip();
            this.tabStrip.Skin = "SitefinityPages";
            this.tabStrip.EnableEmbeddedSkins = false;
            this.tabStrip.Align = TabStripAlign.Right;
            this.tabStrip.ID = "tabStrip1";
            // This must match multiPage's ID below so the tab strip drives the right multipage.
            this.tabStrip.MultiPageID = "multiPage1";
            this.tabStrip.SelectedIndex = 0;
            if (!String.IsNullOrEmpty(this.OnClientTabSelected))
            {
                // The OnClientTabSelected property is wired to the strip's selecting event, so it
                // runs before the selection is made.
                this.tabStrip.OnClientTabSelecting = this.OnClientTabSelected;
            }
            if (!String.IsNullOrEmpty(this.OnClientTabstripLoaded))
            {
                this.tabStrip.OnClientLoad = this.OnClientTabstripLoaded;
            }
            this.toolsDiv.Controls.Add(this.tabStrip);

            HtmlGenericControl divClear = new HtmlGenericControl("div");
            divClear.InnerHtml = "&nbsp;";
            divClear.Attributes.Add("class", "clear");
            this.toolsDiv.Controls.Add(divClear);

            this.multiPage = new RadMultiPage();
            this.multiPage.ID = "multiPage1";
            this.multiPage.CssClass = "wrapper";
            this.multiPage.SelectedIndex = 0;
            this.mainContainer.Controls.Add(this.multiPage);

            // The tabs are created in a fixed order, and the View tab must stay first because
            // index 0 is the fallback tab.
            this.viewTab = this.CreateViewTab(this.tabStrip);
            
            this.propertiesTab = this.CreatePropertiesTab(this.tabStrip);

            if (this.PermissionsSupported)
            {
                this.permissionsTab = this.CreatePermissionsTab(this.tabStrip);
            }
            
            // The history tab appears only when both this editor and the manager allow page
            // history, so historyTab and history may be null.
            if (this.HistorySupported && this.Manager.AllowPageHistory)
            {
                this.historyTab = this.CreateHistoryTab(this.tabStrip);
            }
        }

        #endregion

        #region Rendering

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from nesting a second set of child controls under the
            // old ones. The Mode setter forces such a rebuild when it leaves Root by resetting
            // ChildControlsCreated.
            this.Controls.Clear();
            this.CreateDefaultViewControls();
        }

        /// <summary>
        /// Mono hands control state out by the order in which controls asked for it, the removed
        /// ones included, so the controls of a view about to be rebuilt give up their place first,
        /// and the rebuilt ones take no state saved for others.
        /// </summary>
        protected void ReleaseControlState(Control control)
        {
            if (this.Page == null || !control.HasControls())
                return;
            this.ClearChildControlState();
            foreach (Control child in control.Controls)
            {
                this.Page.UnregisterRequiresControlState(child);
                this.ReleaseControlState(child);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this.OnPreRenderCurrentState();

            // The script is needed only when the tab UI exists: toolsDiv and multiPage are null
            // until the child controls are built.
            if (this.Page != null && toolsDiv != null && multiPage != null)
            {
                //It has to be always loaded because of the RadTabStrip init.
                this.Page.ClientScript.RegisterClientScriptResource(typeof(PageEditorBase), "Telerik.Cms.Resources.pages.js");

                string sh = string.Format("CmsPageViewer.Create(\"{0}\",\"{1}\");\r\n", 
                    toolsDiv.ClientID, multiPage.ClientID);

                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "pageViewer", sh, true);
            }            
        }

        protected virtual void OnPreRenderCurrentState()
        {
            switch (this.modeImpl)
            {
                case PageEditorMode.Select:
                    // A visible status bar changes the viewer's iframe ID by appending "W". This
                    // lets client code or styling tell a shorter frame apart.
                    if (this.pageStatus.Visible || this.lockStatus.Visible)
                        this.pageViewer.IFrame.ID += "W";
                    break;
            }
        }

        #endregion

        #region Unlock/WorkflowCommand

        private void UnlockBtn_Command(object sender, CommandEventArgs e)
        {
            // The source page is reloaded from pageId if it is not cached. It assumes a staged
            // version exists, which holds because the buttons appear only for locked pages.
            IStagedPage staged = this.GetSourcePage().Staged;
            switch (e.CommandName)
            {
                case "Save":
                    staged.CheckIn();
                    break;
                case "Cancel":
                    staged.UndoCheckOut();
                    break;
            }
            // The refresh rebinds so the lock panel reflects the new check-in state.
            this.Refresh();
        }

        private void workflowMenu_Command(object sender, CommandEventArgs e)
        {
            this.Refresh();
        }

        #endregion

        #region Page Properties

        private void pageProps_Updated(object sender, EventArgs e)
        {
            // The refresh rebinds the whole editor so the title, viewer and history show the saved
            // properties.
            this.Refresh();
        }

        #endregion
    }
}
