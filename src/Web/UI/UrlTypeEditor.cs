/*
 * Lets a user pick a CMS page from a site map tree and returns the selected page's ID as a Guid.
 * The tree comes from a template loaded from ItemTemplatePath and starts with an "All Pages" root.
 * Children are loaded one level at a time, only for pages the user may view, and deeper levels
 * load on a server round trip the first time they are expanded. A client script records the
 * clicked node's URL and title for script on the page, and the editor renders no outer tag of its
 * own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

using Telerik;
using Telerik.Cms;
using Telerik.Cms.Security;
using Telerik.Security;
using Telerik.Cms.Web;
using Telerik.Web.UI;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Web.UI
{
    public class UrlTypeEditor : WebUITypeEditor<Guid>
    {
        #region SiteMapContainer
        /// <summary>
        /// Caches the tree found in the template; FindRequiredControl is used, so the template must
        /// provide one.
        /// </summary>
        public class SiteMapContainer : GenericContainer<UrlTypeEditor>
        {
            private RadTreeView tree;

            public SiteMapContainer(UrlTypeEditor owner)
                : base(owner)
            {
            }

            public RadTreeView Tree
            {
                get
                {
                    if (this.tree == null)
                        this.tree = this.FindRequiredControl<RadTreeView>();
                    return this.tree;
                }
            }
        }
        #endregion

        #region Fields

        private SiteMapContainer container;
        private ITemplate itemTemplate;
        private CmsManager manager;
        private RadTreeView tree;
        #endregion

        #region Public Methods
        /// <summary>
        /// Empty overrides keep the Div tag key from being written, so only the children render.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        #endregion

        #region IContainer

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        #endregion

        /// <summary>
        /// Returns the selected node's value, which holds a page ID, or Guid.Empty when the root or
        /// nothing is selected; it reads through container, so child controls must exist. Assigning
        /// a value has no effect.
        /// </summary>
        public override Guid Value
        {
            get 
            {
                if (this.container.Tree.SelectedNode != null)
                    return new Guid(this.container.Tree.SelectedNode.Value);
                else
                    return Guid.Empty;
            }
            set { }
        }
         
        public ITemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set { this.itemTemplate = value; }
        }

        /// <summary>
        /// Stored in view state; when unset or empty, the built-in template path is returned.
        /// </summary>
        public string ItemTemplatePath
        {
            get
            {
                string path = (string)ViewState["ItemTemplatePath"];
                if (!string.IsNullOrEmpty(path))
                    return path;
                return "~/Sitefinity/Admin/ControlTemplates/Pages/SiteMapSelector.ascx";
            }
            set
            {
                this.ViewState["ItemTemplatePath"] = value;
            }
        }

        public SiteMapContainer Container
        {
            get { return this.container; }
        }

        public RadTreeView TreeView
        {
            get { return this.tree; }
        }
        
        #region Init and Data Source
        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The manager must exist before CreateChildControls runs, because LoadNodes reads
            // pages through it.
            this.manager = new CmsManager();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();

            this.container = new SiteMapContainer(this);
            // A template set in code takes precedence; otherwise the path is used only if its file
            // exists, and an empty template is used if it does not.
            if (this.itemTemplate == null && Page != null)
            {
                string viewpath = this.ItemTemplatePath;
                if (File.Exists(this.Page.MapPath(viewpath)))
                {
                    this.itemTemplate = this.Page.LoadTemplate(viewpath);
                }
                else
                {
                    this.itemTemplate = new DefaultTemplate();
                }
            }
            this.itemTemplate.InstantiateIn(this.container);

            tree = this.container.Tree;
            if (tree != null)
            {
                // The handler is attached before any nodes load, so server-side expands at any
                // level reach tree_NodeExpand.
                tree.NodeExpand += new RadTreeViewEventHandler(tree_NodeExpand);
                RadTreeNode rootNode = new RadTreeNode();
                rootNode.CssClass = "cmsRoot";
                rootNode.HoveredCssClass = "cmsRootOver";
                rootNode.SelectedCssClass = "cmsRootSelect";
                // Using Guid.Empty as the root's value lets Value and LoadNodes treat the root
                // like a page ID.
                rootNode.Value = Guid.Empty.ToString();
                rootNode.Text = "All Pages";
                rootNode.Expanded = true;
                rootNode.ToolTip = "";
                tree.Nodes.Add(rootNode);
                // Only the first level is loaded up front.
                this.LoadNodes(rootNode);
            }

            Controls.Add(container);
        }


        private void LoadNodes(RadTreeNode root)
        {
            // Lists the children of the page whose ID is stored in the node's Value.
            System.Collections.IList childPages = this.manager.GetPages(new Guid(root.Value));
            foreach (ICmsPage childPage in childPages)
            {
                // Pages the user cannot view are left out, along with their subtrees.
                PagePermission per = new PagePermission(childPage, Telerik.Security.Permissions.CrudRights.View);
                if (per.CheckDemand())
                {
                    RadTreeNode node = new RadTreeNode();
                    node.Value = childPage.ID.ToString();
                    // PageUrl and PageTitle are node attributes that the client script reads on
                    // click.
                    node.Attributes.Add("PageUrl", this.Page.ResolveUrl(childPage.DefaultUrl.Url));
                    node.Attributes.Add("PageTitle", childPage.MenuName);
                    node.Text = childPage.MenuName;
                    node.ToolTip = childPage.MenuName;
                    // Nodes with children expand through the server, which fills them in
                    // tree_NodeExpand.
                    if (childPage.Pages.Count > 0)
                        node.ExpandMode = TreeNodeExpandMode.ServerSide;
                    // Home page styling takes precedence over the page type checks.
                    if (childPage.ID == Telerik.Cms.Web.UrlHelper.HomePage.ID)
                    {
                        node.CssClass = "cmsHomePageNode";
                        node.HoveredCssClass = "cmsHomePageNodeOver";
                        node.SelectedCssClass = "cmsHomePageNodeSelect";
                    }
                    else if (childPage.PageType == CmsPageType.ExternalUrl)
                    {
                        node.CssClass = "cmsExternalPageNode";
                        node.HoveredCssClass = "cmsExternalPageNodeOver";
                        node.SelectedCssClass = "cmsExternalPageNodeSelect";
                    }
                    else if (childPage.PageType == CmsPageType.Group)
                    {
                        node.CssClass = "cmsPageGroup";
                        node.HoveredCssClass = "cmsPageGroupOver";
                        node.SelectedCssClass = "cmsPageGroupSelect";
                    }
                    root.Nodes.Add(node);
                }
            }
        }
        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The key makes the script register once per page, and the click handler is hooked up
            // in the same step.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("selectedValue"))
            {
                // The script stores the clicked node's PageUrl and PageTitle as properties of the
                // CmsUrlWebEditor function object, not of an instance.
                string scriptText = @"
function CmsUrlWebEditor()
{
    this.selectedValue = '';
    this.selectedTitle = '';
}

function SelectValue(sender, eventArgs)
{
    CmsUrlWebEditor.selectedValue = eventArgs.get_node().get_attributes().getAttribute('PageUrl');
    CmsUrlWebEditor.selectedTitle = eventArgs.get_node().get_attributes().getAttribute('PageTitle');
}
";
                this.container.Tree.OnClientNodeClicking = "SelectValue";
                this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "selectedValue", scriptText, true);
            }
        }

        void tree_NodeExpand(object sender, RadTreeNodeEventArgs e)
        {
            LoadNodes(e.Node);
            // Once filled, the node switches to client-side expand, so later toggles need no round
            // trip and its children are not loaded twice.
            e.Node.ExpandMode = TreeNodeExpandMode.ClientSide;
        }

        private class DefaultTemplate : ITemplate
        {
            void ITemplate.InstantiateIn(Control container)
            {
            }
        }
    }
}
