/*
 * Shows the CMS page hierarchy as a tree, with command buttons for creating, duplicating, moving,
 * deleting and setting the home page, and keeps the selected page ID and a page editor ID in
 * control state. CreateChildControls puts a template into a SiteMapContainer, attaches every
 * button's Command event to button_Command, and fills the tree from the root. It expands only the
 * chain of ancestors that leads to the selected page; other branches load through server
 * callbacks. A hidden field and a hidden link button, driven by a registered client script, post
 * back either a page ID to select or a drag-and-drop triple, which submit_Command handles.
 * Handlers change pages through CmsManager, then reset ChildControlsCreated so the tree is
 * rebuilt, and OnPreRender sets each button's state from the current selection's permissions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Security;
using Telerik.Utilities;
using Telerik.Cms.Web.UI;
using Telerik.Localization;
using Telerik.Security.Permissions;
using Telerik.Web.UI;
using Telerik.Cms.Configuration;
using System.IO;
using System.Web.UI.HtmlControls;

namespace Telerik.Cms.Web.UI
{
    public class SiteMapPanel : CompositeControl
    {
        #region Constants

        /// <summary>
        /// Position token in the third field of the drag-and-drop value; "below" places the dragged
        /// page right after the target.
        /// </summary>
        protected const string BELOW_STRING = "below";
        /// <summary>
        /// "above" places the dragged page right before the target; submit_Command also forces it
        /// when a drop on the root region is retargeted to the first top-level page.
        /// </summary>
        protected const string ABOVE_STRING = "above";

        #endregion

        #region Members

        /// <summary>
        /// Built in CreateChildControls and null before that, which is why OnLoad and OnPreRender
        /// check it.
        /// </summary>
        private SiteMapContainer container;
        /// <summary>
        /// ID of a PageEditor found through NamingContainer; handlers cast the lookup result and
        /// call Select on it, so the ID has to resolve to a PageEditor.
        /// </summary>
        private string pageEditorId;
        /// <summary>
        /// Guid.Empty means the synthetic "All Pages" root node is selected; any other value is a
        /// CMS page ID.
        /// </summary>
        private Guid selectedPageId;
        private ITemplate itemTemplate;

        /// <summary>
        /// Written by the client script; holds either one page GUID or
        /// "source,target[,below|above]" for a drag-and-drop.
        /// </summary>
        private HtmlInputHidden selectedNode;
        /// <summary>
        /// Styled display:none and clicked from script so that its Command event posts the hidden
        /// field's value to submit_Command.
        /// </summary>
        private LinkButton submitButton;

        private CmsManager manager;
        /// <summary>
        /// Ancestors of the selected page, pushed from the page upward, so the top-level ancestor
        /// comes off first; each LoadNodes call pops one level.
        /// </summary>
        private Stack<ICmsPage> route;

        /// <summary>
        /// Every IButtonControl found in the instantiated template; used both to attach
        /// button_Command and to set visibility and enabled state in OnPreRender.
        /// </summary>
        private Dictionary<string, Control> buttons;

        /// <summary>
        /// Set by command handlers and by SetPage on a constraint failure; shown in OnPreRender
        /// together with messageMode.
        /// </summary>
        private string message;
        private MessageMode messageMode;

        #endregion

        #region Properties

        public string PageEditorID
        {
            get
            {
                return this.pageEditorId;
            }
            set
            {
                this.pageEditorId = value;
            }
        }

        /// <summary>
        /// The setter calls Refresh so the tree is rebuilt with the new selection; handlers that
        /// write the field directly reset ChildControlsCreated themselves.
        /// </summary>
        public Guid SelectedPageID
        {
            get
            {
                return this.selectedPageId;
            }
            set
            {
                this.selectedPageId = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// When null, CreateChildControls fills it from ItemTemplatePath, the configured default
        /// path, or DefaultItemTemplate, in that order.
        /// </summary>
        public ITemplate ItemTemplate
        {
            get
            {
                return this.itemTemplate;
            }
            set
            {
                this.itemTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the template of the SiteMapPanel's item.
        /// The value is set only when the itemTemplate property has not been set through markup.
        /// </summary>
        public string ItemTemplatePath
        {
            get
            {
                // Null and empty both read back as empty, which CreateChildControls takes as "use
                // the configured path".
                string path = (string)this.ViewState["ItemTemplatePath"];
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ItemTemplatePath"] = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when there is no valid home page or it can't be loaded as an ICmsPage, so a
        /// missing home page never blocks choosing a new one; otherwise requires ChangeProperties
        /// on the current home page.
        /// </summary>
        protected virtual bool CanChangeHomePage()
        {
            if (UrlHelper.HomePage.IsValid)
            {
                ICmsPage page = this.manager.GetPage(UrlHelper.HomePage.ID) as ICmsPage;
                if (page != null)
                {
                    return new PagePermission(page, PageRights.ChangeProperties).CheckDemand();
                }
            }

            return true;
        }

        /// <summary>
        /// Marking child controls as not created makes the framework call CreateChildControls again
        /// on the next EnsureChildControls, rebuilding the tree and buttons from the current
        /// fields.
        /// </summary>
        public void Refresh()
        {
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Naming container for the instantiated template; Tree finds the RadTreeView with ID
        /// "SiteNavigation" in it.
        /// </summary>
        public class SiteMapContainer : GenericContainer<SiteMapPanel>
        {
            public SiteMapContainer(SiteMapPanel owner)
                : base(owner)
            {
            }

            private RadTreeView tree;
            public RadTreeView Tree
            {
                get
                {
                    // The lookup result is cached per container instance; each rebuild creates a
                    // new container, so the cache never outlives its controls.
                    if (this.tree == null)
                        this.tree = this.FindRequiredControl<RadTreeView>("SiteNavigation");

                    return this.tree;
                }
            }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // nothing should be rendered by this User Control
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // nothing should be rendered by this User Control
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Control state keeps pageEditorId and selectedPageId across postbacks even when
                // ViewState is off.
                this.Page.RegisterRequiresControlState(this);
                this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Resources.SiteMapPanel.js");
            }
            // Created here so the manager exists before postback events and CreateChildControls
            // use it.
            this.manager = new CmsManager();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Clears the message shown on the previous request; messages raised by this request's
            // handlers are shown again in OnPreRender.
            if (container != null)
            {
                container.ShowMessage(String.Empty, MessageMode.Success);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (this.Page != null)
            {
                // By this point the framework has run EnsureChildControls, so a tree reset by a
                // handler is already rebuilt and these client IDs belong to the new hidden field
                // and button.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "id", @"SiteMapPanel.Create('" + this.ClientID + "','" + this.selectedNode.ClientID + "','" + this.submitButton.ClientID + "');", true);
            }

            ICmsPage page = null;
            // With the root selected, Create and the other rights are checked against the root
            // page.
            bool isRootSelect = (this.selectedPageId == Guid.Empty);
            PagePermission permission;

            if (isRootSelect)
            {
                permission = new PagePermission(manager.GetRootPage());
            }
            else
            {
                page = (ICmsPage)manager.GetPage(this.selectedPageId);
                permission = new PagePermission(page);
            }

            // Each button's state is chosen by its CommandName; buttons with any other name keep
            // what the template set.
            foreach (IButtonControl button in this.buttons.Values)
            {
                WebControl button1 = (WebControl)button;
                switch (button.CommandName)
                {
                    case "New":
                        button1.Visible = permission.CheckDemand(CrudRights.Create);
                        break;

                    // A top-level page is checked for Create against the root page, any other page
                    // against itself; with the root selected there is no page to copy, so the
                    // button is disabled.
                    case "Duplicate":
                        if (page != null)
                        {
                            PagePermission duplicatePermission;
                            if (page.Parent == null)
                            {
                                duplicatePermission = new PagePermission(manager.GetRootPage());
                            }
                            else
                            {
                                duplicatePermission = new PagePermission(page);
                            }
                            button1.Enabled = duplicatePermission.CheckDemand(CrudRights.Create);
                        }
                        else
                        {
                            button1.Enabled = false;
                        }
                        break;

                    case "HomePage":
                        // Needs a real page selected, the right to change the current home page
                        // and ChangeProperties on the selected page.
                        button1.Enabled = (!isRootSelect && CanChangeHomePage() && permission.CheckDemand(PageRights.ChangeProperties));
                        break;

                    case "MoveUp":
                        // The root itself can't be reordered, so both move buttons are disabled
                        // when it is selected.
                        button1.Enabled = (!isRootSelect) ? permission.CheckDemand(PageRights.ChangeProperties) : false;
                        break;

                    case "MoveDown":
                        button1.Enabled = (!isRootSelect) ? permission.CheckDemand(PageRights.ChangeProperties) : false;
                        break;

                    case "Delete":
                        // Delete is disabled for the root; an enabled link gets a confirmation
                        // text that depends on whether the page has children.
                        button1.Enabled = (!isRootSelect) ? permission.CheckDemand(CrudRights.Delete) : false;
                        LinkButton lb = button1 as LinkButton;
                        if ((lb != null) && (button1.Enabled))
                        {
                            // The page is loaded again as IPagesContainer to count its children; a
                            // page with children gets the parent-page confirmation.
                            if ((manager.GetPage(this.selectedPageId) as IPagesContainer).Pages.Count > 0)
                            {
                                lb.OnClientClick = "return confirm('" + Resources.Messages.DeleteParentPageConfirmation + "');";
                            }
                            else
                            {
                                lb.OnClientClick = "return confirm('" + Resources.Messages.DeletePageConfirmation + "');";
                            }
                        }
                        break;
                }
            }

            // Messages queued by this request's handlers or SetPage are shown here, after OnLoad
            // cleared the old one.
            if (!(string.IsNullOrEmpty(this.message)) && this.container != null)
            {
                this.container.ShowMessage(this.message, this.messageMode);
            }

            // Registers the tree's client ID with the client-side page viewer on each render.
            string script = String.Format("cmsPageViewer.RegisterNavigation(\"{0}\");\r\n", container.Tree.ClientID);
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "navigation", script, true);
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // Order matches SaveControlState: index 0 is the editor ID, index 1 the selected
                // page ID.
                object[] states = (object[])savedState;

                this.pageEditorId = (string)states[0];
                this.selectedPageId = (Guid)states[1];
            }
        }

        protected override object SaveControlState()
        {
            return new object[] { this.pageEditorId, this.selectedPageId };
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild after Refresh from duplicating the hidden field,
            // button and container.
            this.Controls.Clear();

            this.selectedNode = new HtmlInputHidden();
            this.Controls.Add(this.selectedNode);

            this.submitButton = new LinkButton();
            this.submitButton.Style.Add(HtmlTextWriterStyle.Display, "none");
            this.submitButton.Command += new CommandEventHandler(this.submit_Command);
            this.Controls.Add(this.submitButton);

            this.container = new SiteMapContainer(this);
            // Templates set in markup win; without a Page no template is loaded here. A resolved
            // path whose file doesn't exist on disk falls back to DefaultItemTemplate.
            if (this.itemTemplate == null && this.Page != null)
            {
                string templatePath = string.IsNullOrEmpty(this.ItemTemplatePath) ?
                    ConfigHelper.Handler.SiteMapPanelTemplate :
                    this.ItemTemplatePath;

                if (File.Exists(this.Page.MapPath(templatePath)))
                {
                    // The loaded template is kept in the field, so later rebuilds reuse it without
                    // checking the file again.
                    this.itemTemplate = this.Page.LoadTemplate(templatePath);
                }
                else
                {
                    this.itemTemplate = new DefaultItemTemplate();
                }
            }
            this.itemTemplate.InstantiateIn(this.container);

            this.buttons = this.container.FindControls<IButtonControl>();
            // Attach the Command event, so we don't have to do that in the template.
            foreach (IButtonControl button in this.buttons.Values)
            {
                // Attached here for every button in the template, so templates only need to set
                // CommandName.
                button.Command += new CommandEventHandler(this.button_Command);
            }

            RadTreeView tree = this.container.Tree;
            if (tree != null)
            {
                tree.NodeExpand += new RadTreeViewEventHandler(this.tree_NodeExpand);
                // These client handler names refer to functions in the registered SiteMapPanel.js
                // resource.
                tree.OnClientNodeClicking = "TreeViewBeforeClickHandler";
                tree.OnClientNodeDropping = "TreeViewBeforeDropHandler";
                tree.EnableDragAndDrop = true;

                RadTreeNode root = new RadTreeNode();
                root.CssClass = "cmsRoot";
                root.HoveredCssClass = "cmsRootOver";
                root.SelectedCssClass = "cmsRootSelect";
                // Guid.Empty as the root's value matches the selectedPageId convention and makes
                // LoadNodes fetch top-level pages with GetPages(Guid.Empty).
                root.Value = Guid.Empty.ToString();
                root.Text = "All Pages";
                root.Expanded = true;
                root.ToolTip = Resources.Messages.ClickToManagePages;

                tree.Nodes.Add(root);

                this.route = new Stack<ICmsPage>();
                if (this.selectedPageId != Guid.Empty)
                {
                    // Example: selected C, whose parent is B, whose parent is top-level A, pushes
                    // C, B, A; LoadNodes then pops A at the top level, B under A and C under B.
                    for (ICmsPage current = (ICmsPage)manager.GetPage(this.selectedPageId); current != null; current = current.Parent)
                    {
                        this.route.Push(current);
                    }
                }
                else
                {
                    // The root is marked selected only when no page is selected; otherwise
                    // LoadNodes selects the matching node.
                    root.Selected = true;
                }

                this.LoadNodes(root);
            }

            this.Controls.Add(this.container);
        }

        private void submit_Command(object sender, CommandEventArgs e)
        {
            // A comma marks a drag-and-drop value "source,target[,position]"; without one the
            // value is a page ID to select.
            if (this.selectedNode.Value.IndexOf(',') > -1)
            {
                string[] parameters = this.selectedNode.Value.Split(',');
                Guid srcID = new Guid(parameters[0]);
                Guid trgID = new Guid(parameters[1]);

                //-- UpLevel. if the dragged node is dropped in the region of the expanded root node the 
                //   target id is empty guid. The siteNavigation control sets the root node as target in 
                //   such case.
                //   If there are no parameters[2] in the request the src node will be moved before the 
                //   first node from the navigation tree.
                if (trgID == Guid.Empty && parameters.Length >= 3)
                {
                    // A drop in the root region with a position is retargeted to the first
                    // top-level page and placed above it, so the dragged page becomes first; with
                    // no top-level pages trgID stays empty.
                    if (parameters[2] == SiteMapPanel.BELOW_STRING || parameters[2] == SiteMapPanel.ABOVE_STRING)
                    {
                        IList pages = this.manager.GetPages(Guid.Empty);
                        if (pages.Count > 0)
                        {
                            ICmsPage page = pages[0] as ICmsPage;
                            trgID = page.ID;
                            parameters[2] = SiteMapPanel.ABOVE_STRING;
                        }
                    }
                }

                ICmsPage trg = (ICmsPage)manager.GetPage(trgID);
                ICmsPage src = (ICmsPage)manager.GetPage(srcID);

                if ((parameters.Length >= 3) && (parameters[2] == SiteMapPanel.BELOW_STRING))
                {
                    // Different parents reparent the page next to the target and select the new
                    // parent; the same parent only reorders. Example among ordinals 0 to 3: source
                    // 1 dropped below 3 gets ordinal 3, source 3 dropped below 1 gets 2.
                    if (src.ParentID != trg.ParentID)
                    {
                        this.SetPage(src, trg.Parent, trg.Ordinal + 1);
                        if (trg.Parent != null)
                            this.selectedPageId = trg.Parent.ID;
                    }
                    else
                    {
                        // Dragged downward, the page leaves its place above the target first.
                        this.manager.SetPageOrdinal(src, trg.Ordinal + (src.Ordinal < trg.Ordinal ? 0 : 1));
                    }
                }
                else if ((parameters.Length >= 3) && (parameters[2] == ABOVE_STRING))
                {
                    // Different parents place the page at the target's ordinal under its parent.
                    if (src.ParentID != trg.ParentID)
                    {
                        this.SetPage(src, trg.Parent, trg.Ordinal);
                        if (trg.Parent != null)
                            this.selectedPageId = trg.Parent.ID;
                    }
                    else
                    {
                        // Example: source 1 dropped above 3 gets 2, because removing the source
                        // shifts the target down by one; source 3 dropped above 1 gets 1.
                        this.manager.SetPageOrdinal(src, trg.Ordinal - (src.Ordinal < trg.Ordinal ? 1 : 0));
                    }
                }
                else
                {
                    // No position means a drop onto the node itself: the page becomes its child at
                    // ordinal -1; trg is null when the target is the root, and SetPage treats that
                    // as the top level.
                    this.SetPage(src, trg, -1);
                    if (trg != null)
                        this.selectedPageId = trg.ID;
                }
            }
            else
            {
                // Parsed with the Guid constructor, which throws FormatException for a value that
                // isn't a GUID.
                this.selectedPageId = new Guid(this.selectedNode.Value);
            }
            PageEditor editor = (PageEditor)this.NamingContainer.FindControl(this.pageEditorId);
            editor.Select(this.selectedPageId);
            // Discards the tree built at the start of the postback so PreRender rebuilds it with
            // the moved pages and the new selection.
            this.ChildControlsCreated = false;
        }

        private void SetPage(ICmsPage srcPage, ICmsPage trgPage, int ordinal)
        {
            Guid trgParentId = Guid.Empty;
            if (trgPage != null)
            {
                trgParentId = trgPage.ID;
            }

            // Returns without any change when the page is already under the target parent, so a
            // drop onto its own parent does nothing.
            if ((srcPage.Parent == null) && (trgParentId == Guid.Empty) ||
                (srcPage.Parent != null) && (trgParentId == srcPage.Parent.ID))
            {
                return;
            }

            PagePermission permission = new PagePermission(srcPage, PageRights.ChangeProperties);
            // The ChangeProperties demand comes before the constraint checks and before any change
            // is made.
            permission.Demand();

            try
            {
                // The parent constraint gets the target parent and the page's ID, the name
                // constraint the target parent and the page's name; both must hold.
                IConstraint parentConstraint = new PageParentConstraint(trgParentId, srcPage.ID, this.manager);
                IConstraint nameConstraint = new PageNameConstraint(trgParentId, srcPage.Name, this.manager);

                Constraints.Enforce(new And(parentConstraint, nameConstraint));
            }
            catch (ConsistencyException ce)
            {
                // A ConsistencyException becomes an error message shown in OnPreRender, and the
                // move is skipped.
                this.message = ce.Message;
                this.messageMode = MessageMode.Error;

                return;
            }

            // An ordinal of -1 comes from a drop onto a node.
            this.manager.SetParent(srcPage, trgPage, ordinal);
        }

        /// <summary>
        /// Adds child nodes under the node whose Value is a page ID (Guid.Empty for the root). Each
        /// call pops at most one route entry and recurses only into the matching child, so only the
        /// selected path is loaded up front.
        /// </summary>
        private void LoadNodes(RadTreeNode root)
        {
            ICmsPage page = null;
            if (this.route.Count > 0)
            {
                page = this.route.Pop();
            }

            foreach (ICmsPage entry in manager.GetPages(new Guid(root.Value)))
            {
                PagePermission permission = new PagePermission(entry, CrudRights.View);

                // Pages without View permission are skipped together with their whole subtree.
                if (!permission.CheckDemand())
                    continue;

                RadTreeNode node = new RadTreeNode();
                node.Value = entry.ID.ToString();

                // Without localization the label is the menu name. With a current-language version
                // it is the menu name, plus the page name in em when the UI culture isn't the
                // default. Otherwise a "[no culture]" marker with the page name is shown.
                if (LocalizationManager.PersistenceMode == Localization.Configuration.PersistenceMode.None)
                {
                    node.Text = HttpUtility.HtmlEncode(entry.MenuName);
                    node.ToolTip = entry.Name + ": " + entry.MenuName;
                }
                else if (entry.HasCurrentLanguageVersion)
                {
                    if (System.Globalization.CultureInfo.CurrentUICulture.Equals(LocalizationManager.DefaultCulture))
                    {
                        node.Text = HttpUtility.HtmlEncode(entry.MenuName);
                    }
                    else
                    {
                        // Added as a LiteralControl so the em markup renders, while the names
                        // inside stay HTML-encoded.
                        node.Controls.Add(new LiteralControl(string.Format("{0}<em>({1})</em>", HttpUtility.HtmlEncode(entry.MenuName), HttpUtility.HtmlEncode(entry.Name))));
                    }
                    node.ToolTip = entry.Name + ": " + entry.MenuName;
                }
                else
                {
                    node.Controls.Add(new LiteralControl(string.Format("[no {0}]<em>({1})</em>", HttpUtility.HtmlEncode(System.Globalization.CultureInfo.CurrentUICulture.Name), HttpUtility.HtmlEncode(entry.Name))));
                    node.ToolTip = entry.Name + ": " + string.Format(Resources.Messages.Page_NoLangVersionTip, System.Globalization.CultureInfo.CurrentUICulture.Name);
                }

                // For the page on the selected path: expand and recurse if it has children, and
                // select it if it is the selected page itself.
                if ((page != null) && (page.ID == entry.ID))
                {
                    if (entry.Pages.Count > 0)
                    {
                        node.Expanded = true;
                        this.LoadNodes(node);
                    }

                    if (entry.ID == this.SelectedPageID)
                    {
                        node.Selected = true;
                    }
                }
                else if (entry.Pages.Count > 0)
                {
                    // Other parents load their children on expand through a server callback, which
                    // reaches tree_NodeExpand.
                    node.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
                }

                bool editable = permission.CheckDemand(PageRights.ChangeProperties);
                // Dragging and dropping are allowed only on pages the user may change.
                node.AllowDrag = node.AllowDrop = editable;

                // Only the first match styles the node: locked content page, then home page,
                // external URL, group. External and group pages replace the tooltip instead of
                // adding to it.
                if (entry.PageType == CmsPageType.ContentPage && entry.Staged.Locked)
                {
                    node.CssClass = "cmsLockedPageNode";
                    node.HoveredCssClass = "cmsLockedPageNodeOver";
                    node.SelectedCssClass = "cmsLockedPageNodeSelect";
                    node.ToolTip += " (" + String.Format(Resources.Messages.LockedBy, entry.Staged.Modifier) + ")";
                }
                else if (entry.ID == UrlHelper.HomePage.ID)
                {
                    node.CssClass = "cmsHomePageNode";
                    node.HoveredCssClass = "cmsHomePageNodeOver";
                    node.SelectedCssClass = "cmsHomePageNodeSelect";
                }
                else if (entry.PageType == CmsPageType.ExternalUrl)
                {
                    node.CssClass = "cmsExternalPageNode";
                    node.HoveredCssClass = "cmsExternalPageNodeOver";
                    node.SelectedCssClass = "cmsExternalPageNodeSelect";
                    node.ToolTip = Resources.Messages.ExternalPage + ": " + entry.ExternalUrl;
                }
                else if (entry.PageType == CmsPageType.Group)
                {
                    node.CssClass = "cmsPageGroup";
                    node.HoveredCssClass = "cmsPageGroupOver";
                    node.SelectedCssClass = "cmsPageGroupSelect";
                    node.ToolTip = Resources.Messages.GroupPage + ": " + entry.Name;
                }

                root.Nodes.Add(node);
            }
        }

        private void tree_NodeExpand(object sender, RadTreeNodeEventArgs e)
        {
            // Loads the children of the node that was expanded, using its Value as the parent page
            // ID.
            this.LoadNodes(e.Node);
        }

        private void button_Command(object sender, CommandEventArgs e)
        {
            ICmsPage page = null;
            PagePermission permission = null;

            // Every branch but Duplicate resolves through this editor; MoveUp, MoveDown and
            // HomePage reselect the current page, and Delete selects the page chosen below.
            PageEditor editor = (PageEditor)this.NamingContainer.FindControl(this.pageEditorId);
            switch (e.CommandName)
            {
                case "New":
                    editor.Insert(this.selectedPageId);
                    break;

                case "Duplicate":
                    page = (ICmsPage)manager.GetPage(this.selectedPageId);
                    string name;
                    int index = 1;
                    Guid parentID = page.ParentID;
                    // Tries "Name_copy1", "Name_copy2" and so on until PageNameConstraint accepts
                    // the name under the same parent.
                    do
                    {
                        string tempName = string.Format("{0}_copy{1}", page.Name, index++);
                        // Over 50 characters, the name is cut by the excess; index was already
                        // incremented. Example: a 48-character name gives 54 characters for
                        // "_copy1", so 4 are cut and the result is the 44 characters plus
                        // "_copy2", 50 in all.
                        if (tempName.Length > 50)
                        {
                            int diff = tempName.Length - 50;
                            tempName = page.Name.Substring(0, page.Name.Length - diff);
                            tempName = string.Format("{0}_copy{1}", tempName, index);
                        }
                        name = tempName;

                        PageNameConstraint nameConstraint = new PageNameConstraint(parentID, name, manager);
                        if (nameConstraint.Eval())
                            break;

                    }
                    while (true);

                    // The copy goes last among its siblings: its ordinal is the parent's current
                    // child count, or the root page's child count for top-level pages.
                    int newOrdinal = 0;
                    if (parentID != Guid.Empty)
                        newOrdinal = page.Parent.Pages.Count;
                    else
                    {
                        IRootPage root = manager.GetRootPage();
                        newOrdinal = root.Pages.Count;
                    }

                    bool isRecursive = false;
                    string recursive = e.CommandArgument as string;
                    // The command argument "Recursive" passes true for isRecursive to
                    // DuplicatePage.
                    if ((recursive != null) && recursive.Equals("Recursive"))
                    {
                        isRecursive = true;
                    }

                    ICmsPage copyPage = manager.DuplicatePage(page, name, isRecursive);
                    copyPage.Ordinal = newOrdinal;
                    copyPage.MenuName = page.MenuName;

                    manager.SavePage(copyPage);

                    // Set through the property so Refresh runs and the tree shows the copy.
                    this.SelectedPageID = copyPage.ID;
                    editor.Select(copyPage);
                    editor.SetPropertiesTab();
                    break;

                case "HomePage":
                    // Failing the home-page check queues an error message instead of changing
                    // anything.
                    if (!this.CanChangeHomePage())
                    {
                        this.message = Resources.Messages.PermissionError;
                        this.messageMode = MessageMode.Error;
                        break;
                    }

                    page = (ICmsPage)manager.GetPage(this.selectedPageId);
                    permission = new PagePermission(page, PageRights.ChangeProperties);
                    permission.Demand();

                    manager.SetHomePage(page);
                    // Rebuilt so the home-page node styling moves to the new page.
                    this.ChildControlsCreated = false;
                    editor.Select(this.selectedPageId);
                    break;

                case "MoveUp":
                    // MovePage changes the order in storage; the rebuild shows it.
                    this.MovePage(true);
                    this.ChildControlsCreated = false;
                    editor.Select(this.selectedPageId);
                    break;

                case "MoveDown":
                    this.MovePage(false);
                    this.ChildControlsCreated = false;
                    editor.Select(this.selectedPageId);
                    break;

                case "Delete":
                    page = (ICmsPage)manager.GetPage(this.selectedPageId);
                    permission = new PagePermission(page, CrudRights.Delete);
                    permission.Demand();

                    // Manage the selection so the editor doesn't go into a weird state.
                    if (page.Parent == null)
                    {
                        IList pages = manager.GetPages(Guid.Empty);
                        if (pages.Count == 1)
                        {
                            this.selectedPageId = Guid.Empty;
                        }
                        else
                        {
                            int position = pages.IndexOf(page);
                            if (position >= pages.Count - 1)
                                --position;
                            else
                                ++position;

                            this.selectedPageId = ((ICmsPage)pages[position]).ID;
                        }
                    }
                    else
                    {
                        if (page.Parent.Pages.Count == 1)
                        {
                            this.selectedPageId = page.Parent.ID;
                        }
                        else
                        {
                            int position = page.Parent.Pages.IndexOf(page);
                            if (position >= page.Parent.Pages.Count - 1)
                                --position;
                            else
                                ++position;

                            this.selectedPageId = ((ICmsPage)page.Parent.Pages[position]).ID;
                        }
                    }

                    // Deleted only after the selection is chosen, because the sibling lists are
                    // read through the page being deleted.
                    manager.DeletePage(page);
                    this.ChildControlsCreated = false;
                    editor.Select(this.selectedPageId);
                    this.message = Resources.Messages.PageDeleted_Message;
                    this.messageMode = MessageMode.Success;
                    break;
            }
        }

        /// <summary>
        /// Reorders the selected page among its siblings with wrap-around: up from ordinal 0 gives
        /// count, past the last position; down from the last gives 0. Example with 3 siblings: 1 up
        /// becomes 0, 0 up becomes 3, 2 down becomes 0. With one sibling or none nothing changes.
        /// </summary>
        private void MovePage(bool up)
        {
            ICmsPage page = (ICmsPage)manager.GetPage(this.selectedPageId, true);
            PagePermission permission = new PagePermission(page, PageRights.ChangeProperties);
            permission.Demand();

            int count;
            if (page.Parent != null)
            {
                count = page.Parent.Pages.Count;
            }
            else
            {
                count = manager.GetPages(Guid.Empty).Count;
            }

            if (count > 1)
            {
                int newOrdinal;
                if (up)
                {
                    if (page.Ordinal == 0)
                    {
                        newOrdinal = count;
                    }
                    else
                    {
                        newOrdinal = page.Ordinal - 1;
                    }
                }
                else
                {
                    if (page.Ordinal == count - 1)
                    {
                        newOrdinal = 0;
                    }
                    else
                    {
                        newOrdinal = page.Ordinal + 1;
                    }
                }

                manager.SetPageOrdinal(page, newOrdinal);
            }
        }

        /// <summary>
        /// Its InstantiateIn adds nothing to the container, and the class doesn't implement
        /// ITemplate.
        /// </summary>
        private class DefaultSiteMapNodeTemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// Fallback UI: a "New" link, a list with HomePage, MoveUp, MoveDown and Delete links, and
        /// the tree. The CommandNames must match the cases in button_Command and OnPreRender.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                LinkButton createNewLink = new LinkButton();
                createNewLink.CommandName = "New";
                createNewLink.CssClass = "CmsButLeft new";
                container.Controls.Add(createNewLink);

                HtmlGenericControl createNewStrong = new HtmlGenericControl("strong");
                createNewStrong.Attributes.Add("class", "CmsButRight light");
                createNewStrong.InnerText = Resources.Messages.CreateNewPage;
                createNewLink.Controls.Add(createNewStrong);

                #region Sitemap tools

                HtmlGenericControl siteMapTools = new HtmlGenericControl("div");
                siteMapTools.Attributes.Add("class", "SiteMapTools");
                container.Controls.Add(siteMapTools);

                HtmlGenericControl sitemapTools = new HtmlGenericControl("ul");
                siteMapTools.Controls.Add(sitemapTools);


                HtmlGenericControl liopt1 = new HtmlGenericControl("li");
                liopt1.Attributes.Add("class", "PageDefault");
                sitemapTools.Controls.Add(liopt1);

                // Button - Make page startpage
                LinkButton makePageButton = new LinkButton();
                makePageButton.ToolTip = Resources.Messages.SetSelectedHomePage;
                makePageButton.Text = Resources.Messages.SetHomePage;
                makePageButton.CommandName = "HomePage";
                liopt1.Controls.Add(makePageButton);


                HtmlGenericControl liopt2 = new HtmlGenericControl("li");
                liopt2.Attributes.Add("class", "PageUp");
                sitemapTools.Controls.Add(liopt2);

                // Button - Move up
                LinkButton moveUpLink = new LinkButton();
                moveUpLink.ToolTip = Resources.Messages.MoveUpTip;
                moveUpLink.Text = Resources.Messages.MoveUp;
                moveUpLink.CommandName = "MoveUp";
                liopt2.Controls.Add(moveUpLink);

                HtmlGenericControl liopt3 = new HtmlGenericControl("li");
                liopt3.Attributes.Add("class", "PageDown");
                sitemapTools.Controls.Add(liopt3);

                // Button - Move down
                LinkButton moveDownLink = new LinkButton();
                moveDownLink.ToolTip = Resources.Messages.MoveDownTip;
                moveDownLink.Text = Resources.Messages.MoveDown;
                moveDownLink.CommandName = "MoveDown";
                liopt3.Controls.Add(moveDownLink);

                HtmlGenericControl liopt4 = new HtmlGenericControl("li");
                liopt4.Attributes.Add("class", "PageDelete");
                sitemapTools.Controls.Add(liopt4);

                // Button - Delete
                LinkButton deleteLink = new LinkButton();
                deleteLink.ToolTip = "Delete the selected page";
                deleteLink.Text = "Delete";
                deleteLink.CommandName = "Delete";
                // Asks for confirmation before posting; OnPreRender also sets OnClientClick on
                // this link when delete is enabled.
                deleteLink.Attributes.Add("onclick", "return confirm('" + Resources.Messages.AreYouSure + "');");
                liopt4.Controls.Add(deleteLink);

                RadTreeView tree = new RadTreeView();
                // Must match the "SiteNavigation" ID that SiteMapContainer.Tree looks up.
                tree.ID = "SiteNavigation";
                tree.EnableEmbeddedSkins = false;
                tree.Skin = "SitefinitySiteMap";

                container.Controls.Add(tree);
                #endregion
            }
        }
        
    }
}
