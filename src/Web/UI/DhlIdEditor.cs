/*
 * Shows the site's pages in a templated RadTreeView and lets the user pick one, whose ID becomes
 * the editor's Guid value. OnInit creates the CmsManager that CreateChildControls, LoadNodes and
 * Value rely on. CreateChildControls instantiates the template in a SiteMapContainer, adds a root
 * node and loads its first level; deeper levels load when a node is expanded on the server.
 * DependentProperties exposes the selected page ID and its default URL under "PageId" and
 * "NavigateUrl", recomputed from the tree on each read once children exist.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Resources;
using Telerik.Web.UI;
using System.Web;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Web;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Type of web editor for selecting a page by its ID.
    /// </summary>
    public class DhlIdEditor : WebUITypeEditor<Guid>, IControlPropertyEditor
    {
        #region nested
        /// <summary>
        /// Empty template, used when no file exists at ItemTemplatePath.
        /// </summary>
        private class DefaultTemplate : System.Web.UI.ITemplate
        {
            public void InstantiateIn(System.Web.UI.Control container)
            {
                //do nothing
            }
        }
        #endregion

        #region Fields

        private SiteMapContainer container;
        private System.Web.UI.ITemplate itemTemplate;
        private CmsManager manager;
        private RadTreeView tree;

        private Guid pageId;
        string navigateUrl;
        private CheckBox useAsDynLnk;

        private System.Collections.Generic.Dictionary<string, object> dependentProps;
        #endregion

        /// <summary>
        /// The begin and end tags write nothing, so only the child controls render, with no
        /// wrapping div.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        #region Properties

        public override Guid Value
        {
            get
            {
                // Example: selecting the root gives Guid.Empty, which is returned without a
                // lookup. Any other node's value is parsed as a GUID, the page is loaded through
                // the manager and its ID is returned; malformed text makes the Guid constructor
                // throw.
                Guid id = Guid.Empty;
                if (container.Tree.SelectedNode != null)
                {
                    id = new Guid(container.Tree.SelectedNode.Value);
                }

                if (id != Guid.Empty)
                {
                    return ((IPageBase)(ICmsPage)manager.GetPage(id)).ID;
                }
                else
                {
                    return Guid.Empty;
                }
            }

            set
            {
            }
        }

        public ITemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set { this.itemTemplate = value; }
        }

        public string ItemTemplatePath
        {
            get
            {
                // The path is kept in view state; when unset or empty, the SiteMapSelector.ascx
                // template path is used.
                var path = (string)this.ViewState["ItemTemplatePath"];
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
                return @"~/Sitefinity/Admin/ControlTemplates/Pages/SiteMapSelector.ascx";
            }

            set { this.ViewState["ItemTemplatePath"] = value; }
        }

        public SiteMapContainer Container
        {
            get { return this.container; }
        }

        public RadTreeView TreeView
        {
            get { return this.tree; }
        }

        #endregion

        #region Methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.manager = new CmsManager();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            this.container = new SiteMapContainer(this);
            // The template is chosen in order: one assigned through ItemTemplate, then the file at
            // ItemTemplatePath if it exists on disk, otherwise an empty DefaultTemplate.
            if (this.itemTemplate == null && this.Page != null)
            {
                string templatePath = this.ItemTemplatePath;
                if (System.IO.File.Exists(this.Page.MapPath(templatePath)))
                {
                    this.itemTemplate = this.Page.LoadTemplate(templatePath);
                }
                else
                {
                    this.itemTemplate = new DefaultTemplate();
                }
            }

            this.itemTemplate.InstantiateIn(this.container);
            this.tree = this.container.Tree;
            if (this.tree != null)
            {
                this.tree.NodeExpand += new RadTreeViewEventHandler(this.tree_NodeExpand);
                // The root carries Guid.Empty as its value, so Value returns Guid.Empty when it is
                // selected; it starts expanded, with its first level loaded right away.
                RadTreeNode root = new RadTreeNode { CssClass = "cmsRoot", HoveredCssClass = "cmsRootOver", SelectedCssClass = "cmsRootSelect", Value = Guid.Empty.ToString(), Text = Resources.Messages.AllPages, Expanded = true, ToolTip = "" };
                this.tree.Nodes.Add(root);

                LoadNodes(root);
            }

            this.Controls.Add(this.container);
        }

        private void LoadNodes(RadTreeNode root)
        {
            RadTreeNode node;
            // The manager is asked for the pages under the parent node's GUID, so every node value
            // passed here must parse as a GUID.
            foreach (ICmsPage p in this.manager.GetPages(new Guid(root.Value)))
            {
                node = new RadTreeNode();
                node.Value = ((IPageBase)p).ID.ToString();
                node.Text = p.MenuName;
                node.ToolTip = p.MenuName;
                // set expand-node image
                if (((IPagesContainer)p).Pages.Count > 0)
                {
                    // Pages with children expand on the server, so tree_NodeExpand loads their
                    // children only when first opened.
                    node.ExpandMode = TreeNodeExpandMode.ServerSide;
                }

                // set home page image
                if (((IPageBase)p).ID == Telerik.Cms.Web.UrlHelper.HomePage.ID)
                {
                    // The home page check comes first, so a home page that is also an external
                    // link or a group gets the home page classes.
                    node.CssClass = "cmsHomePageNode";
                    node.HoveredCssClass = "cmsHomePageNodeOver";
                    node.SelectedCssClass = "cmsHomePageNodeSelect";
                }
                else if (p.PageType == CmsPageType.ExternalUrl)
                {
                    node.CssClass = "cmsExternalPageNode";
                    node.HoveredCssClass = "cmsExternalPageNodeOver";
                    node.SelectedCssClass = "cmsExternalPageNodeSelect";
                }
                else if (p.PageType == CmsPageType.Group)
                {
                    node.CssClass = "cmsPageGroup";
                    node.HoveredCssClass = "cmsPageGroupOver";
                    node.SelectedCssClass = "cmsPageGroupSelect";
                }

                root.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Gets or sets the associated object properties.
        /// </summary>
        /// <value>The dependent properties.</value>
        public System.Collections.Generic.IDictionary<string, object> DependentProperties
        {
            get
            {
                // The dictionary is created once, seeded with the current field values.
                if (this.dependentProps == null)
                {
                    this.dependentProps = new System.Collections.Generic.Dictionary<string, object>();
                    this.dependentProps.Add("PageId", this.pageId);
                    this.dependentProps.Add("NavigateUrl", this.navigateUrl);
                }
                // Before child controls exist there is no tree to read, so the stored values are
                // returned; afterwards every read recomputes them from the current selection.
                if (this.ChildControlsCreated)
                {
                    this.SetDependentProperties(this.Value);
                }
                return this.dependentProps;
            }
        }

        private void SetDependentProperties(System.Guid valuePageId)
        {
            if (this.TreeView.SelectedNode != null)
            {
                RadTreeNode node = this.TreeView.SelectedNode;
                // selected site map node is the id of the site page at the server
                string mid = node.Value;
                // A non-GUID node value resets pageId to Guid.Empty; an empty value leaves the
                // previous pageId.
                if (!string.IsNullOrEmpty(mid))
                {
                    try
                    {
                        this.pageId = new Guid(mid);
                    }
                    catch
                    {
                        this.pageId = Guid.Empty;
                    }
                }

                // NavigateUrl comes from the page's DefaultUrl; if the lookup returns null, the
                // previous URL stays. With no selected node, both fields keep their earlier
                // values.
                CmsManager manager = new CmsManager();
                ICmsPage page = (ICmsPage)manager.GetPage(this.Value);
                if (page != null)
                {
                    this.navigateUrl = page.DefaultUrl.Url;
                }
            }
            this.dependentProps["PageId"] = this.pageId;
            this.dependentProps["NavigateUrl"] = this.navigateUrl;
        }

        #endregion

        private void tree_NodeExpand(object sender, RadTreeNodeEventArgs e)
        {
            // Loads the node's children, then switches it to client-side expansion so later
            // toggles do not post back to load them again.
            this.LoadNodes(e.Node);
            e.Node.ExpandMode = TreeNodeExpandMode.ClientSide;
        }

        /// <summary>
        /// Template container of DhlIdEditor that reflects its tree view as a property.
        /// </summary>
        public class SiteMapContainer : Telerik.Cms.Web.UI.GenericContainer<DhlIdEditor>
        {
            private RadTreeView tree;

            public SiteMapContainer(DhlIdEditor owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Gets the reference to the tree view - corresponding control from the SiteMapSelector template.
            /// </summary>
            public RadTreeView Tree
            {
                get
                {
                    // The tree is looked up once in the instantiated template through
                    // FindRequiredControl and then cached.
                    if (this.tree == null)
                    {
                        this.tree = this.FindRequiredControl<RadTreeView>();
                    }
                    return this.tree;
                }
            }
        }
    }
}
