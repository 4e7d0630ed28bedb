/*
 * Lists CMS pages in a GridView built from a loaded list template, with search, a workflow status
 * filter, bulk workflow actions on checked rows, per-row delete, and selection that is passed on
 * to the parent PageEditor. CreateChildControls connects a PagesDataSource to the grid found
 * inside a ListContainer that holds the instantiated template; the data source's business object
 * is this control's lazily created CmsManager. Search and filter handlers change the data source's
 * search field, filter text or workflow status and rebind from page 0. dataSource_Selected then
 * sets the grid title and the workflow action buttons from the returned rows. OnPreRender applies
 * error text, empty-view switching, filter highlighting and the client checkbox script once
 * binding has settled.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;

using Telerik.Cms.Configuration;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Workflow;
using Telerik.Workflow.WebControls;
using Telerik.Cms.Security;
using SecurityManager = Telerik.Security.SecurityManager;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:ManagePagesGrid runat=server></{0}:ManagePagesGrid>")]
    [DefaultProperty("Text")]
    public class ManagePagesGrid : CompositeControl
    {
        /// <summary>
        /// Pairs a display label with an ApprovalStatus name. GetFilterItems builds these as the
        /// filter repeater's data items, and WorkflowFilter_ItemDataBound compares Value with the
        /// data source's filter text.
        /// </summary>
        public class FilterItem
        {
            private string text;
            private string val;

            public FilterItem(string text, string val)
            {
                this.text = text;
                this.val = val;
            }

            public string Text
            {
                get { return text; }
            }

            public string Value
            {
                get { return val; }
            }
        }

        /// <summary>
        /// Raised through OnDelete after a delete that did not fail with a SecurityException, and
        /// only when a parent editor is present.
        /// </summary>
        public event EventHandler Delete;

        #region Private fields

        /// <summary>
        /// Instantiated into listCnt; when it is not set, CreateChildControls fills it from a
        /// template path or a DefaultListTemplate.
        /// </summary>
        private ITemplate listTemplate;
        private ListContainer listCnt;
        private PagesDataSource dataSource;
        /// <summary>
        /// Created on first use by Manager and also handed to the data source in
        /// dataSource_ObjectCreating, so grid queries and the page lookups in grid_RowDataBound and
        /// WorkflowActions_Command go through one instance.
        /// </summary>
        private Telerik.Cms.CmsManager manager;
        /// <summary>
        /// Editor that receives selection changes and owns the site map panel refreshed after a
        /// delete; when it is null, both steps are skipped.
        /// </summary>
        private PageEditor ParentPageEditor;
        /// <summary>
        /// Set by Refresh so that OnPreRender rebinds the grid once before rendering.
        /// </summary>
        private bool refreshNeeded;

        /// <summary>
        /// Holds a SecurityException message from a failed delete until OnPreRender copies it into
        /// messageControl.
        /// </summary>
        private string errorMessage;
        private HtmlGenericControl messageControl;

        #endregion

        public ManagePagesGrid(PageEditor parent)
        {
            this.ParentPageEditor = parent;
        }

        #region Base properties
        /// <summary>
        /// Creates one CmsManager per control instance on first access; code in this class reads
        /// the manager through this property rather than through the field.
        /// </summary>
        public Telerik.Cms.CmsManager Manager
        {
            get
            {
                if (this.manager == null)
                {
                    this.manager = new CmsManager();
                }

                return this.manager;
            }
        }

        /// <summary>
        /// Only flags the grid for rebinding; the DataBind itself happens in OnPreRender, so a call
        /// made at any point before prerender takes effect in the same request.
        /// </summary>
        public void Refresh()
        {
            this.refreshNeeded = true;
        }

        /// <summary>
        /// Left empty, along with RenderEndTag, so the child controls render without the outer
        /// element a WebControl would otherwise write.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Virtual path of a template file, kept in view state. A null or empty value reads as
        /// string.Empty, and CreateChildControls then falls back to the configured
        /// AllPagesListTemplate.
        /// </summary>
        public string ListTemplatePath
        {
            get
            {
                string str = (string)ViewState["ListTemplatePath"];
                if (!String.IsNullOrEmpty(str))
                {
                    return str;
                }

                return string.Empty;
            }

            set
            {
                ViewState["ListTemplatePath"] = value;
            }
        }

        [TemplateContainer(typeof(ManagePagesGrid))]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue(null)]
        [Browsable(false)]
        public ITemplate ListTemplate
        {
            get
            {
                return this.listTemplate;
            }
            set
            {
                this.listTemplate = value;
            }
        }
        #endregion
        #region Event handlers
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            // Builds the tree in a fixed order: message paragraph, data source, then template
            // container. The Grid and optional-control lookups on listCnt only find anything after
            // the template has been instantiated into it.
            this.Controls.Clear();

            this.messageControl = new HtmlGenericControl("p");
            this.Controls.Add(this.messageControl);

            this.dataSource = new PagesDataSource();
            this.dataSource.ID = "PagesDataSource1";
            this.dataSource.ObjectCreating += new PagesDataSourceObjectEventHandler(dataSource_ObjectCreating);
            this.dataSource.Deleted += new ObjectDataSourceStatusEventHandler(dataSource_Deleted);
            this.dataSource.Selected += new PagesDataSourceStatusEventHandler(dataSource_Selected);
            this.Controls.Add(this.dataSource);

            this.listCnt = new ListContainer(this);

            // An inline ListTemplate wins. Otherwise ListTemplatePath, or failing that the
            // configured AllPagesListTemplate, is loaded only if its mapped file exists; a
            // DefaultListTemplate is used when neither path resolves.
            if (this.listTemplate == null && this.Page != null)
            {
                string tmplPath = this.ListTemplatePath;
                if (String.IsNullOrEmpty(tmplPath))
                {
                    tmplPath = ConfigHelper.Handler.AllPagesListTemplate;
                }

                if (!string.IsNullOrEmpty(tmplPath) && File.Exists(this.Page.MapPath(tmplPath)))
                {
                    this.listTemplate = this.Page.LoadTemplate(tmplPath);
                }
                else
                {
                    this.listTemplate = new DefaultListTemplate(this);
                }
            }
            this.listTemplate.InstantiateIn(this.listCnt);

            GridView grid = this.listCnt.Grid;
            // The key order matters: WorkflowActions_Command reads Values[0] as the page Guid and
            // Values[1] as the language int, and grid_SelectedIndexChanged casts SelectedValue,
            // which is the first key, to Guid.
            grid.DataKeyNames = new string[] { "ID", "LangID" };
            grid.DataSourceID = this.dataSource.ID;
            grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
            grid.RowDataBound += new GridViewRowEventHandler(grid_RowDataBound);

            // HasWorkflow is true only when the template supplied a workflowFilter repeater, and
            // LoadWorkflowControls looks for it only when the manager allows page workflow.
            if (this.listCnt.HasWorkflow)
            {
                this.listCnt.WorkflowFilter.DataSource = GetFilterItems();
                this.listCnt.WorkflowFilter.ItemCommand += new RepeaterCommandEventHandler(WorkflowFilter_ItemCommand);
                this.listCnt.ViewAllButton.Command += new CommandEventHandler(ViewAllButton_Command);
                this.listCnt.WorkflowActions.Command += new CommandEventHandler(WorkflowActions_Command);

                // With workflow, column 5 becomes sortable by status. Without workflow, column 0,
                // which holds the selection checkboxes, is hidden, and that also skips the
                // checkbox script set up in OnPreRender.
                grid.Columns[5].SortExpression = "WorkflowStatus";
            }
            else
            {
                grid.Columns[0].Visible = false;
            }

            // The search button is optional in the template; without one, no search handler is
            // attached.
            if (this.listCnt.SearchButton != null)
            {
                this.listCnt.SearchButton.Command += new CommandEventHandler(SearchButton_Command);
            }

            this.Controls.Add(this.listCnt);
        }

        /// <summary>
        /// Empty search text sets both SearchField and FilterExpr to empty strings, which removes
        /// the search. Non-empty text uses the selected search field, or MenuName when the template
        /// has no field selector. For example, the text "About" with no selector filters MenuName
        /// by "About". The grid then rebinds from its first page.
        /// </summary>
        private void SearchButton_Command(object sender, CommandEventArgs e)
        {
            if (this.listCnt.SearchWords != null)
            {
                string searchField = string.Empty;
                string searchText = this.listCnt.SearchWords.Text;
                if (!string.IsNullOrEmpty(searchText))
                {
                    if (this.listCnt.SearchField != null)
                    {
                        searchField = this.listCnt.SearchField.SelectedValue;
                    }
                    else
                    {
                        searchField = "MenuName";
                    }
                }
                this.dataSource.SearchField = searchField;
                this.dataSource.FilterExpr = searchText;
                BindGrid();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs after postback events, so it reflects any search, filter, delete or workflow
            // action handled earlier in the request.
            base.OnPreRender(e);

            // Set the message of error if any
            if (!string.IsNullOrEmpty(this.errorMessage))
            {
                this.messageControl.InnerHtml = this.errorMessage;
                this.messageControl.Attributes.Add("class", "Error");
                this.messageControl.Visible = true;
            }
            else
            {
                this.messageControl.Visible = false;
            }

            GridView grid = this.listCnt.Grid;

            // Rebinds only when Refresh was called; handlers that changed the query have already
            // rebound through BindGrid.
            if (refreshNeeded)
            {
                grid.DataBind();
            }

            // The no-pages view is used only when the grid is empty and the data source's
            // SearchField is the empty string. An empty result while a search field is set keeps
            // the default view.
            if (this.dataSource.SearchField == "" && grid.Rows.Count == 0)
            {
                this.listCnt.SetNoPagesView();
            }
            else
            {
                this.listCnt.SetDefaultView();
            }

            // The viewAll button is marked sel unless the data source is filtering by Status. In
            // that case WorkflowFilter_ItemDataBound is attached before DataBind, so it can mark
            // the matching status link instead.
            if (this.listCnt.HasWorkflow)
            {
                if (this.dataSource.SearchField == "Status")
                {
                    this.listCnt.WorkflowFilter.ItemDataBound += new RepeaterItemEventHandler(WorkflowFilter_ItemDataBound);
                    ((WebControl)this.listCnt.ViewAllButton).CssClass = "";
                }
                else
                {
                    ((WebControl)this.listCnt.ViewAllButton).CssClass = "sel";
                }

                this.listCnt.WorkflowFilter.DataBind();
            }

            // register Javascript for check functionality

            if (grid.Columns[0].Visible && grid.Rows.Count > 0)
            {
                // Reached only when the checkbox column is shown and rows exist. HasActions is
                // false only when the template's gridActionsPanel exists and is hidden; then the
                // header and every row checkbox are disabled and their cells get the checkOff
                // class.
                bool gridReadOnly = this.listCnt.HasActions;

                //header checkbox
                CheckBox headerCheck = grid.HeaderRow.Cells[0].FindControl("checkAll") as CheckBox;

                if (headerCheck != null)
                {
                    if (!gridReadOnly)
                    {
                        headerCheck.Enabled = false;
                        grid.HeaderRow.Cells[0].CssClass = "checkOff";
                    }

                    // After this line, the header checkbox's Enabled state equals HasActions
                    // whatever happened above. Its client ID goes into the CheckBoxIDs client
                    // array together with its onclick handler.
                    headerCheck.Enabled = gridReadOnly;
                    headerCheck.Attributes.Add("onclick", "ChangeAllCheckBoxStates(this.checked);");
                    this.Page.ClientScript.RegisterArrayDeclaration("CheckBoxIDs", "'" + headerCheck.ClientID + "'");
                }

                //row checkboxes
                foreach (GridViewRow row in grid.Rows)
                {
                    headerCheck = row.Cells[0].FindControl("rowCheck") as CheckBox;
                    if (headerCheck != null)
                    {
                        if (!gridReadOnly)
                        {
                            headerCheck.Enabled = false;
                            row.Cells[0].CssClass = "checkOff";
                        }

                        // Rows whose checkbox was disabled, either here or during row binding
                        // (such as locked pages or pages without workflow permissions), get no
                        // handler and are left out of CheckBoxIDs.
                        if (headerCheck.Enabled)
                        {
                            headerCheck.Attributes.Add("onclick", "ChangeHeaderAsNeeded();");
                            this.Page.ClientScript.RegisterArrayDeclaration("CheckBoxIDs", "'" + headerCheck.ClientID + "'");
                        }
                    }
                }
            }

            // Registered on every prerender, including when no checkbox setup ran above.
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Resources.managePagesGrid.js");
        }

        /// <summary>
        /// Styles and enables each data row from its CmsPageInfo. Locked pages, and pages without
        /// workflow permissions while actions are shown, get a disabled checkbox. Other rows are
        /// classed as home page, external link or group, and groups show noPreview instead of
        /// preview in cell 6. Cell 3 is blanked when DateModified equals DateTime.MinValue. The
        /// delete cell 7 is either disabled or given a confirm prompt.
        /// </summary>
        private void grid_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                CmsPageInfo data = (CmsPageInfo)e.Row.DataItem;

                // hide the checkbox for locked pages
                if (data.Locked)
                {
                    CheckBox selector = e.Row.FindControl("rowCheck") as CheckBox;

                    if (selector != null)
                    {
                        selector.Enabled = false;
                    }

                    e.Row.CssClass = "cms_locked";
                }
                else if (this.listCnt.HasActions && !data.HasWorkflowPermissions)
                {
                    CheckBox selector = e.Row.FindControl("rowCheck") as CheckBox;

                    if (selector != null)
                    {
                        selector.Enabled = false;
                    }

                    e.Row.CssClass = "cms_noPermissions";
                }
                else
                {
                    if (data.ID == Telerik.Cms.Web.UrlHelper.HomePage.ID)
                    {
                            e.Row.CssClass = "cmsHomePageNode";
                    }

                    else if (data.PageType == CmsPageType.ExternalUrl)
                    {
                        e.Row.CssClass = "cmsExternalPageNode";
                    }

                    else if (data.PageType == CmsPageType.Group)
                    {
                        e.Row.CssClass = "cmsPageGroup";

                        Control c1 = e.Row.Cells[6].FindControl("noPreview");
                        if (c1 != null)
                        {
                            c1.Visible = true;
                        }

                        Control c2 = e.Row.Cells[6].FindControl("preview");
                        if (c2 != null)
                        {
                            c2.Visible = false;
                        }
                    }
                }

                if (DateTime.Compare(data.DateModified, DateTime.MinValue) == 0)
                {
                    e.Row.Cells[3].Text = "";
                }

                // The page is loaded again to build a PagePermission. Delete is blocked when
                // IsDisabled applies or the user lacks the Delete right. A locked page can still
                // be deleted by its last modifier or by an unrestricted user, because IsDisabled
                // is false for them.
                ICmsPage cmsPage = (ICmsPage)Manager.GetPage(data.ID);
                Telerik.Cms.Security.PagePermission permission = new Telerik.Cms.Security.PagePermission(cmsPage);

                if (this.IsDisabled(data) || !permission.CheckDemand(CrudRights.Delete))
                {
                    e.Row.Cells[7].Enabled = false;
                    e.Row.Cells[7].CssClass = "gridActions deleteDis";
                }
                else
                {
                    // When the confirm dialog returns false, the click is cancelled, so the delete
                    // only reaches the data source after the user accepts.
                    LinkButton delButton = e.Row.Cells[7].FindControl("cmdDelete") as LinkButton;
                    delButton.Attributes.Add("onclick", "return confirm('ATTENTION! If this page has CHILD PAGES, they will be deleted, too. Are you sure you want to delete this page and all its child pages?');");
                }
            }
        }
        /// <summary>
        /// Attached only in OnPreRender while filtering by Status. It gives the class sel to the
        /// first control of the item whose Value matches FilterExpr case-insensitively and clears
        /// the class on the others. For example, FilterExpr "draft" marks the item with Value
        /// "Draft".
        /// </summary>
        private void WorkflowFilter_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                if (e.Item.Controls.Count > 0)
                {
                    FilterItem dataItem = (FilterItem)e.Item.DataItem;
                    IAttributeAccessor link = e.Item.Controls[0] as IAttributeAccessor;

                    if (this.dataSource.SearchField == "Status" && this.dataSource.FilterExpr.Equals(dataItem.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        link.SetAttribute("class", "sel");
                    }
                    else
                    {
                        link.SetAttribute("class", "");
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the shared Manager as the data source's business object, so the data source
        /// does not construct its own.
        /// </summary>
        private void dataSource_ObjectCreating(object sender, PagesDataSourceEventArgs e)
        {
            e.ObjectInstance = this.Manager;
        }

        /// <summary>
        /// Applies the workflow command named by the command argument to each checked row. Each
        /// row's data keys give the page ID and language ID. Rows are skipped when the staged
        /// version is locked, the page has no workflow, or the user lacks the right for the current
        /// stage. Otherwise the first matching event activity is executed, and the grid rebinds if
        /// any activity ran.
        /// </summary>
        private void WorkflowActions_Command(object sender, CommandEventArgs e)
        {
            string cmdArg = (string)e.CommandArgument;
            bool refreshGrid = false;

            GridView grid = this.listCnt.Grid;

            foreach (GridViewRow row in grid.Rows)
            {
                CheckBox check = row.FindControl("rowCheck") as CheckBox;

                if (check != null && check.Checked)
                {
                    DataKey key = grid.DataKeys[row.RowIndex];

                    Guid pageID = (Guid)key.Values[0];
                    int langID = (int)key.Values[1];

                    ICmsPage cmsPage = this.Manager.GetPageLanguageVersion(pageID, langID);

                    // A page version that no longer exists ends the loop and forces a rebind; rows
                    // handled before it keep their result.
                    if (cmsPage == null)
                    {
                        refreshGrid = true;
                        break;
                    }

                    if (!cmsPage.Staged.Locked)
                    {
                        WorkflowInstance workflow = cmsPage.GetWorkflow();
                        if (workflow != null)
                        {
                            Telerik.Cms.Security.PagePermission permission = new Telerik.Cms.Security.PagePermission(cmsPage);

                            PageWorkflow wfStaging = (PageWorkflow)workflow.Activity;

                            bool assignOk = true;
                            // The right required depends on the current stage: Modify for a
                            // draft, Approve when sent for approval, and Publish once approved. Any
                            // other status needs no extra right.
                            switch (wfStaging.ApprovalStatus)
                            {
                                case ApprovalStatus.Draft:
                                    assignOk = permission.CheckDemand(CrudRights.Modify);
                                    break;
                                case ApprovalStatus.ForApproval:
                                    assignOk = permission.CheckDemand(Telerik.Cms.Security.PageRights.Approve);
                                    break;
                                case ApprovalStatus.Approved:
                                    assignOk = permission.CheckDemand(Telerik.Cms.Security.PageRights.Publish);
                                    break;
                            }

                            if (assignOk)
                            {
                                // FindActivity searches the whole activity tree, so the command
                                // can sit at any depth. If no activity has that CommandName, the
                                // row is left unchanged.
                                EventActivity wfActivity = this.FindActivity(cmdArg, wfStaging.Activities);
                                if (wfActivity != null)
                                {
                                    wfActivity.Execute(WorkflowRuntime.Instance);

                                    refreshGrid = true;
                                }
                            }
                        }
                    }
                }
            }

            if (refreshGrid)
            {
                this.BindGrid();
            }
        }

        /// <summary>
        /// Clears the search controls and sets the status filter to None, which dataSource_Selected
        /// treats as unfiltered, then rebinds from the first page.
        /// </summary>
        private void ViewAllButton_Command(object sender, CommandEventArgs e)
        {
            this.ClearSearch();

            this.dataSource.WorkflowStatus = Telerik.Workflow.ApprovalStatus.None;

            this.BindGrid();
        }

        private void WorkflowFilter_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            this.ClearSearch();

            // Enum.Parse throws ArgumentException for a string that names no ApprovalStatus
            // member; every Value produced by GetFilterItems parses.
            this.dataSource.WorkflowStatus = (Telerik.Workflow.ApprovalStatus)Enum.Parse(typeof(Telerik.Workflow.ApprovalStatus), (string)e.CommandArgument);
            this.BindGrid();

            // After rebinding, the first child control of the event source gets the class sel.
            if (((Control)source).Controls.Count > 0)
            {
                WebControl link = ((Control)source).Controls[0] as WebControl;

                if (link != null)
                {
                    link.CssClass = "sel";
                }
            }
        }

        private void grid_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // SelectedValue is the first data key, the page ID. The parent editor selects that
            // page and sets SelectedPageID on its site map.
            Guid pageID = (Guid)((GridView)sender).SelectedValue;

            if (this.ParentPageEditor != null)
            {
                this.ParentPageEditor.Select(pageID);

                this.ParentPageEditor.SiteMap.SelectedPageID = pageID;
            }
        }

        private void dataSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            // A SecurityException is stored for OnPreRender and marked handled, so the data source
            // does not rethrow it. Otherwise, when a parent editor exists, the site map panel
            // found by the editor's panel ID in its naming container is refreshed, Delete is
            // raised and an info message is shown.
            if (e.Exception != null && e.Exception is SecurityException)
            {
                this.errorMessage = e.Exception.Message;

                e.ExceptionHandled = true;
            }
            else
            {
                if (this.ParentPageEditor != null)
                {
                    string panelID = this.ParentPageEditor.SiteMapPanelId;
                    SiteMapPanel sitemap = (SiteMapPanel)this.ParentPageEditor.NamingContainer.FindControl(panelID);
                    sitemap.Refresh();

                    this.OnDelete(new EventArgs());
                    this.ShowMessage(Resources.Messages.PageDeleted_Message, MessageMode.Info);
                }
            }
        }

        /// <summary>
        /// Runs after each select. With workflow, it picks a representative page through
        /// GetFirstWorkflowPage, binds that page's workflow ID to the action commands, and shows
        /// the actions panel only when commands exist. It then builds the title. For example,
        /// status Draft with 3 results gives the PagesByStatus text with the localized Draft name,
        /// followed by " - " and AllPagesResultTitle formatted with "3". Zero results format "no"
        /// instead.
        /// </summary>
        private void dataSource_Selected(object sender, PagesDataSourceStatusEventArgs e)
        {
            string listTitle = string.Empty;

            if (this.listCnt.HasWorkflow)
            {
                IList pagesFound = (IList)e.ReturnValue;

                CmsPageInfo firstPage = null;

                if (this.dataSource.WorkflowStatus != ApprovalStatus.None)
                {
                    firstPage = this.GetFirstWorkflowPage(pagesFound, true);
                    // Looks up the resource key PageStatus_ followed by the status name; a missing
                    // resource falls back to the enum name, as in GetFilterItems.
                    string statusName = Resources.Messages.ResourceManager.GetString("PageStatus_" + this.dataSource.WorkflowStatus.ToString());
                    if (statusName == null)
                    {
                        statusName = this.dataSource.WorkflowStatus.ToString();
                    }

                    listTitle = string.Format(Resources.Messages.PagesByStatus, statusName);
                }
                else
                {
                    firstPage = this.GetFirstWorkflowPage(pagesFound, false);
                }

                bool actionsVisibility = false;
                if (firstPage != null)
                {
                    this.listCnt.WorkflowActions.DataSource = new Guid[] { firstPage.CmsPage.WorkflowID };
                    this.listCnt.WorkflowActions.DataBind();

                    actionsVisibility = this.listCnt.WorkflowActions.CommandsCount > 0;
                }

                this.listCnt.SetActionsVisibility(actionsVisibility);
            }

            if (string.IsNullOrEmpty(listTitle))
            {
                listTitle = Resources.Messages.AllPages;
            }
            if (e.TotalItemsCount > 0)
            {
                listTitle = listTitle + " - " + string.Format(Resources.Messages.AllPagesResultTitle, e.TotalItemsCount.ToString());
            }
            else
            {
                listTitle = listTitle + " - " + string.Format(Resources.Messages.AllPagesResultTitle, "no");
            }

            this.listCnt.SetGridTitle(listTitle);
        }

        #endregion

        public void ShowMessage(string message, MessageMode messageMode)
        {
            // Ensures the child controls exist first, so this can be called before the tree has
            // been built.
            this.EnsureChildControls();

            if (this.listCnt != null)
            {
                this.listCnt.ShowMessage(message, messageMode);
            }
        }

        protected void OnDelete(EventArgs e)
        {
            if (this.Delete != null)
            {
                this.Delete(this, e);
            }
        }

        #region Helper methods
        /// <summary>
        /// Returns the first unlocked page, or null when every page is locked. Unfiltered, it
        /// returns null as soon as an unlocked page's status differs from the first unlocked
        /// page's, so dataSource_Selected hides the actions for mixed lists. [locked, Draft, Draft]
        /// returns the first Draft page; [Draft, Approved] returns null. When filtered and the
        /// first page is locked, the first unlocked page is returned at once, without comparing the
        /// rest.
        /// </summary>
        private CmsPageInfo GetFirstWorkflowPage(IList pages, bool filtered)
        {
            CmsPageInfo firstPage = null;

            if (pages.Count > 0)
            {
                firstPage = (CmsPageInfo)pages[0];
                if (firstPage.Locked)
                {
                    firstPage = null;
                }

                if (pages.Count == 1)
                {
                    return firstPage;
                }

                CmsPageInfo secondPage = null;
                for (int i = 1; i < pages.Count; i++)
                {
                    secondPage = (CmsPageInfo)pages[i];
                    if (secondPage.Locked)
                    {
                        secondPage = null;
                    }
                    else if (firstPage == null)
                    {
                        firstPage = secondPage;

                        if (filtered)
                        {
                            return firstPage;
                        }
                    }
                    else if (!firstPage.WorkflowStatus.Equals(secondPage.WorkflowStatus))
                    {
                        return null;
                    }
                }
            }

            return firstPage;
        }

        /// <summary>
        /// Searches depth first, checking each activity before its children. It recurses even into
        /// an EventActivity whose name does not match, and the first match in that order is
        /// returned.
        /// </summary>
        private EventActivity FindActivity(string name, IList<Activity> activities)
        {
            foreach (Activity act in activities)
            {
                if ((act is EventActivity) && ((EventActivity)act).CommandName == name)
                {
                    return (EventActivity)act;
                }

                EventActivity result = this.FindActivity(name, act.Activities);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Resets the search text and selects the first search field, but only when the template
        /// has a search box.
        /// </summary>
        private void ClearSearch()
        {
            if (this.listCnt.SearchWords != null)
            {
                this.listCnt.SearchWords.Text = string.Empty;
                if (this.listCnt.SearchField != null)
                {
                    this.listCnt.SearchField.SelectedIndex = 0;
                }

            }
        }

        private void BindGrid()
        {
            // Resetting PageIndex to 0 keeps a changed query from landing on a page beyond its new
            // row count.
            this.listCnt.Grid.PageIndex = 0;
            this.listCnt.Grid.DataBind();
        }

        /// <summary>
        /// Builds one item per ApprovalStatus name except None. Each item is labelled by the
        /// resource PageStatus_ plus the name, or by the raw name when that resource is missing;
        /// for example, Draft is labelled by PageStatus_Draft when that resource exists.
        /// </summary>
        private IList<FilterItem> GetFilterItems()
        {
            IList<FilterItem> filterItems = new List<FilterItem>();

            foreach (string statusName in System.Enum.GetNames(typeof(ApprovalStatus)))
            {
                if (statusName != ApprovalStatus.None.ToString())
                {
                    string localized = Resources.Messages.ResourceManager.GetString("PageStatus_" + statusName);

                    filterItems.Add(new FilterItem(localized != null ? localized : statusName, statusName));
                }
            }

            return filterItems;
        }

        private bool IsDisabled(CmsPageInfo page)
        {
            // True only for a locked page whose last modifier is not the current user (names
            // compared case-insensitively), and only when the user is not unrestricted.
            bool isDisabled = page.Locked
                && !SecurityManager.GetCurrentUserName().Equals(page.Modifier, StringComparison.OrdinalIgnoreCase)
                && !SecurityManager.IsCurrentUserUnrestricted();

            return isDisabled;
        }
        #endregion

        #region Nested class: ListContainer
        /// <summary>
        /// Holds the instantiated list template and finds its named controls on first use: the grid
        /// on the first Grid access, the search controls on the first search property read, and the
        /// workflow controls on the first workflow property read. Each group is looked up once and
        /// cached behind its own flag.
        /// </summary>
        public class ListContainer : GenericContainer<ManagePagesGrid>
        {
            #region Private
            /// <summary>
            /// Guards LoadWorkflowControls. It is set before SetDefaultVisibility runs, so the
            /// nested SetActionsVisibility call does not start another load.
            /// </summary>
            private bool workflowLoaded;
            private bool optionalLoaded;

            private IButtonControl viewAllButton;
            private GridView grid;

            private Repeater workflowFilter;
            private HtmlGenericControl gridActionsPanel;
            private IButtonControl searchButton;
            private ITextControl searchWords;
            private ListControl searchField;
            private WorkflowActionCommnads workflowActions;

            #endregion

            public ListContainer(ManagePagesGrid owner) :
                base(owner)
            {
            }

            public GridView Grid
            {
                get
                {
                    if (this.grid == null)
                    {
                        this.grid = this.FindRequiredControl<GridView>("GridView1");
                    }

                    return this.grid;
                }
            }

            public IButtonControl SearchButton
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.searchButton;
                }
            }
            public ITextControl SearchWords
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.searchWords;
                }
            }
            public ListControl SearchField
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.searchField;
                }
            }
            public bool HasWorkflow
            {
                get
                {
                    this.LoadWorkflowControls();
                    return (this.workflowFilter != null);
                }
            }

            public Repeater WorkflowFilter
            {
                get
                {
                    this.LoadWorkflowControls();
                    return this.workflowFilter;
                }
            }

            public WorkflowActionCommnads WorkflowActions
            {
                get
                {
                    this.LoadWorkflowControls();
                    return this.workflowActions;
                }
            }

            public IButtonControl ViewAllButton
            {
                get
                {
                    this.LoadWorkflowControls();
                    return this.viewAllButton;
                }
            }

            public bool HasActions
            {
                // True when the template has no gridActionsPanel or when that panel is visible;
                // OnPreRender and grid_RowDataBound use it to decide whether row checkboxes stay
                // enabled.
                get
                {
                    LoadWorkflowControls();
                    return gridActionsPanel == null || gridActionsPanel.Visible;
                }
            }

            public void SetActionsVisibility(bool visible)
            {
                // Does nothing when the template lacks gridActionsPanel.
                LoadWorkflowControls();

                if (this.gridActionsPanel != null)
                {
                    this.gridActionsPanel.Visible = visible;
                }
            }

            public void SetGridTitle(string title)
            {
                HtmlGenericControl titleControl = this.FindOptionalControl<HtmlGenericControl>("gridTitle");

                if (titleControl != null)
                {
                    titleControl.Visible = true;
                    titleControl.InnerText = title;
                }
            }

            public void HideGridTitle()
            {
                HtmlGenericControl titleControl = this.FindOptionalControl<HtmlGenericControl>("gridTitle");

                if (titleControl != null)
                {
                    titleControl.Visible = false;
                }
            }

            public void SetNoPagesView()
            {
                // Acts only on the switch from list to empty view. It hides every child of
                // mainPanel, or of the whole template when mainPanel is missing, except
                // MessageControl instances, then shows emptyWindow. Without the Create right on
                // the root page, newPageLinkHolder is hidden as well.
                HtmlGenericControl noPagesControl = this.FindOptionalControl<HtmlGenericControl>("emptyWindow");

                if (noPagesControl != null && !noPagesControl.Visible)
                {
                    Control container = this.TemplateContainer.FindControl("mainPanel");
                    if (container == null)
                    {
                        container = this.TemplateContainer;
                    }

                    foreach (Control ctrl in container.Controls)
                    {
                        // don't hide messages in the dialog
                        if (!(ctrl is MessageControl))
                        {
                            ctrl.Visible = false;
                        }
                    }

                    noPagesControl.Visible = true;

                    // hide 'create new' link if no create permissions exist
                    Telerik.Cms.Security.PagePermission permission = new Telerik.Cms.Security.PagePermission((ISecured)Owner.Manager.GetRootPage(), CrudRights.Create);
                    if (!permission.CheckDemand())
                    {
                        Control cnt = this.FindOptionalControl<Control>("newPageLinkHolder");
                        if (cnt != null)
                        {
                            cnt.Visible = false;
                        }
                    }
                }
            }

            public void SetDefaultView()
            {
                // Reverses SetNoPagesView while emptyWindow is showing. Every child is made
                // visible again, which can include toolsPanel and gridActionsPanel, so
                // SetDefaultVisibility reapplies the workflow-based visibility afterwards.
                HtmlGenericControl noPagesControl = this.FindOptionalControl<HtmlGenericControl>("emptyWindow");

                if (noPagesControl != null && noPagesControl.Visible)
                {
                    Control container = this.TemplateContainer.FindControl("mainPanel");
                    if (container == null)
                    {
                        container = this.TemplateContainer;
                    }

                    foreach (Control ctrl in container.Controls)
                    {
                        ctrl.Visible = true;
                    }
                    noPagesControl.Visible = false;

                    SetDefaultVisibility(this.Owner.Manager.AllowPageWorkflow);
                }
            }

            private void LoadWorkflowControls()
            {
                // Reads AllowPageWorkflow once. gridActionsPanel is looked up in either case, but
                // the filter, the action commands and the viewAll button only when workflow is
                // allowed; otherwise they stay null and HasWorkflow reports false.
                if (!this.workflowLoaded)
                {
                    bool allowWF = this.Owner.Manager.AllowPageWorkflow;
                    this.gridActionsPanel = this.FindOptionalControl<HtmlGenericControl>("gridActionsPanel");
                    if (allowWF)
                    {
                        this.workflowFilter = this.FindRequiredControl<Repeater>("workflowFilter");
                        this.workflowActions = this.FindRequiredControl<WorkflowActionCommnads>("workflowActions");
                        this.viewAllButton = (IButtonControl)this.FindControl(typeof(IButtonControl), "viewAll", false);
                    }

                    this.workflowLoaded = true;
                    SetDefaultVisibility(allowWF);
                }
            }

            private void SetDefaultVisibility(bool allowWorkflow)
            {
                // Shows toolsPanel only with workflow, and the actions panel only when workflow is
                // allowed and the action control has commands. The && short-circuit keeps
                // workflowActions, which is null without workflow, from being read.
                HtmlGenericControl toolsPanel = this.FindOptionalControl<HtmlGenericControl>("toolsPanel");

                if (toolsPanel != null)
                {
                    toolsPanel.Visible = allowWorkflow;
                }

                this.SetActionsVisibility(allowWorkflow && this.workflowActions.CommandsCount > 0);
            }

            private void LoadOptionalControls()
            {
                // Every search control is optional; a missing one stays null, and the callers
                // check for null before using it.
                if (!this.optionalLoaded)
                {
                    this.searchButton = (IButtonControl)this.FindControl(typeof(IButtonControl), "searchButton", false);
                    this.searchField = this.FindOptionalControl<ListControl>("searchField");
                    this.searchWords = (ITextControl)this.FindControl(typeof(ITextControl), "searchWords", false);

                    this.optionalLoaded = true;
                }
            }
        }
        #endregion

        #region Default page list tempalte
        class DefaultListTemplate : ITemplate
        {
            ManagePagesGrid parent;

            public DefaultListTemplate(ManagePagesGrid parent)
            {
                this.parent = parent;
            }

            public void InstantiateIn(Control container)
            {
            }
        }
        #endregion
    }
}
