/*
 * Type editor that lets a user pick a CMS page from a tree and returns that page's URL.
 * CreateChildControls instantiates an item template into a SiteMapContainer, finds its
 * RadTreeView, adds an All Pages root and loads one level of site map children. Deeper levels load
 * on demand through server callbacks. Value reads the selected node's page ID on the server, while
 * the script registered in OnPreRender records the clicked node's URL and title on the client.
 * Subclasses override Value and GetPageDefaultURL to return other forms of the selection.
 */
using System;

using System.Collections;
using System.Resources;
using System.IO;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;

using Telerik.Web.UI;
using Telerik.Cms.Web;
using Telerik.Cms;

namespace Telerik.Cms.Web.UI
{
    public class CmsUrlWebEditor : WebUITypeEditor<System.String>
    {
        /// <summary>
        /// Built in CreateChildControls; it holds the instantiated template and finds the tree
        /// inside it.
        /// </summary>
        SiteMapContainer container;
        ITemplate itemTemplate;
        /// <summary>
        /// Created in OnInit; the Value getter uses it to load the selected page.
        /// </summary>
        private CmsManager manager;
        private RadTreeView tree;

        /// <summary>
        /// Empty, as is RenderEndTag, so no wrapping tag is written around the editor's children
        /// despite TagKey.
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


        public override string Value
        {
            get
            {
                Guid currentPageID = System.Guid.Empty;
                // Builds the tree first, so the selection can be read even when Value is the first
                // member used.
                this.EnsureChildControls();
                
                //returns the ID of the selected page
                if (this.container.Tree.SelectedNode != null)
                {
                    currentPageID = new Guid(((ControlItem)this.container.Tree.SelectedNode).Value);
                }

                // The All Pages root carries Guid.Empty, so selecting it, or selecting nothing,
                // gives an empty string.
                if (currentPageID != System.Guid.Empty)
                {
                    return GetPageDefaultURL((ICmsPage)manager.GetPage(currentPageID));
                }
                return string.Empty;
            }

            //don't remove the setter, for some reason the type editor expects a setter
            set
            {
            }
        }

        protected virtual string GetPageDefaultURL(ICmsPage page)
        {
            // External URL pages return their external address; other pages return their default
            // URL.
            if (page.PageType == CmsPageType.ExternalUrl)
            {
                return page.ExternalUrl;
            }
            return page.DefaultUrl.Url;
        }

        public ITemplate ItemTemplate
        {
            get
            {
                return itemTemplate;
            }
            set
            {
                itemTemplate = value;
            }
        }

        public string ItemTemplatePath
        {
            get
            {
                // A path stored in ViewState wins; a null or empty value falls back to the
                // built-in selector template.
                string tpath = (string)this.ViewState["ItemTemplatePath"];
                if (!String.IsNullOrEmpty(tpath)) return tpath;
                return "~/Sitefinity/Admin/ControlTemplates/Pages/SiteMapSelector.ascx";
            }
            set
            {
                this.ViewState["ItemTemplatePath"] = value;
            }
        }

        public SiteMapContainer Container
        {
            get
            {
                return this.container;
            }
        }

        public RadTreeView TreeView
        {
            get
            {
                return this.tree;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            manager = new CmsManager();
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            this.container = new SiteMapContainer(this);

            // An assigned ItemTemplate is used as is. Otherwise the template file is loaded when
            // it exists on disk, and DefaultTemplate, which adds no controls, is the fallback.
            if (this.itemTemplate == null && Page != null)
            {
                string tpath = this.ItemTemplatePath;
                if (System.IO.File.Exists(Page.MapPath(tpath)))
                {
                    itemTemplate = Page.LoadTemplate(tpath);
                }
                else
                {
                    itemTemplate = new DefaultTemplate();
                }
            }

            this.itemTemplate.InstantiateIn(this.container);

            // The tree comes from the template's content; when Tree is null, the tree setup is
            // skipped.
            this.tree = this.container.Tree;
            if (this.tree != null)
            {
                // Nodes with children use ServerSideCallBack expansion, and this handler loads
                // their children when they expand.
                this.tree.NodeExpand += new Telerik.Web.UI.RadTreeViewEventHandler(tree_NodeExpand);

                RadTreeNode root = new RadTreeNode();
                ((System.Web.UI.WebControls.WebControl)root).CssClass = "cmsRoot";
                root.HoveredCssClass = "cmsRootOver";
                root.SelectedCssClass = "cmsRootSelect";
                // The root's value is the empty GUID string. LoadNodes passes it as a site map
                // key, and Value treats it as no page.
                Guid i = Guid.Empty;
                ((ControlItem)root).Value = i.ToString();
                ((ControlItem)root).Text = "All Pages";
                root.Expanded = true;
                ((System.Web.UI.WebControls.WebControl)root).ToolTip = "";
                this.tree.Nodes.Add(root);

                // Loads only the first level; deeper levels arrive through tree_NodeExpand.
                this.LoadNodes(root);
            }

            this.Controls.Add(this.container);
        }

        private void LoadNodes(RadTreeNode root)
        {
            // Clearing first keeps repeated expansion of the same node from duplicating its
            // children.
            root.Nodes.Clear();
            // do not use senderNode to establish the key because it may exeedthe 512 characters in the cookie
            // find the siteMapNode from the key of the expanded node
            System.Web.SiteMapNode sitemapNode = CmsSiteMap.Provider.FindSiteMapNodeFromKey(((Telerik.Web.UI.ControlItem)root).Value);
            // A key the provider does not know leaves the node with no children.
            if (sitemapNode == null) return;

            foreach (System.Web.SiteMapNode nodeBase in CmsSiteMap.Provider.GetChildNodes(sitemapNode, SiteMapDisplayMode.All))
            {
                // Child nodes that are not CmsSiteMapNode are skipped.
                CmsSiteMapNode node = nodeBase as CmsSiteMapNode;

                if (node != null)
                {
                    // Example: provider name P and key k give a PageUrl of [P]k; PageUrlResolved
                    // is the same string passed through ResolveUrl.
                    string nodeUrl = "[" + Telerik.Cms.CmsManager.DefaultProviderName + "]" + node.Key;
                    Telerik.Web.UI.RadTreeNode treeNode = new Telerik.Web.UI.RadTreeNode();
                    ((ControlItem)treeNode).Value = node.Key;
                    ((System.Web.UI.WebControls.WebControl)treeNode).Attributes.Add("PageUrl", nodeUrl);
                    ((System.Web.UI.WebControls.WebControl)treeNode).Attributes.Add("PageTitle", node.Title);
                    ((System.Web.UI.WebControls.WebControl)treeNode).Attributes.Add("PageUrlResolved", ResolveUrl(nodeUrl));
                    ((ControlItem)treeNode).Text = node.Title;
                    ((System.Web.UI.WebControls.WebControl)treeNode).ToolTip = node.Title;

                    System.Collections.IList childNodesCollection = CmsSiteMap.Provider.GetChildNodes(node, SiteMapDisplayMode.All);
                    // Only nodes with children get callback expansion; leaves keep the default
                    // mode.
                    if (childNodesCollection != null && childNodesCollection.Count > 0)
                    {
                        treeNode.ExpandMode = Telerik.Web.UI.TreeNodeExpandMode.ServerSideCallBack;
                    }

                    // The home page style takes precedence over the external URL and group styles.
                    if (node.PageID == UrlHelper.HomePage.ID)
                    {
                        ((System.Web.UI.WebControls.WebControl)treeNode).CssClass = "cmsHomePageNode";
                        treeNode.HoveredCssClass = "cmsHomePageNodeOver";
                        treeNode.SelectedCssClass = "cmsHomePageNodeSelect";
                    }
                    else if (node.PageType == Telerik.Cms.CmsPageType.ExternalUrl)
                    {
                        ((System.Web.UI.WebControls.WebControl)treeNode).CssClass = "cmsExternalPageNode";
                        treeNode.HoveredCssClass = "cmsExternalPageNodeOver";
                        treeNode.SelectedCssClass = "cmsExternalPageNodeSelect";
                    }
                    else if (node.PageType == Telerik.Cms.CmsPageType.Group)
                    {
                        ((System.Web.UI.WebControls.WebControl)treeNode).CssClass = "cmsPageGroup";
                        treeNode.HoveredCssClass = "cmsPageGroupOver";
                        treeNode.SelectedCssClass = "cmsPageGroupSelect";
                    }

                    root.Nodes.Add(treeNode);
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
        	base.OnPreRender(e);

            // The script block is registered once per page under the key selectedValue, and the
            // tree's client click handler is hooked up in the same step.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("selectedValue"))
            {
                // SelectValue stores the clicked node's PageUrl, PageTitle and PageUrlResolved
                // attributes as properties on the CmsUrlWebEditor function object, where client
                // code reads the selection.
                var script = "\r\nfunction CmsUrlWebEditor()\r\n{\r\n    this.selectedValue = '';\r\n    this.selectedTitle = '';\r\n    this.selectedUrl = '';\r\n}\r\n\r\nfunction SelectValue(sender, eventArgs)\r\n{\r\n    CmsUrlWebEditor.selectedValue = eventArgs.get_node().get_attributes().getAttribute('PageUrl');\r\n    CmsUrlWebEditor.selectedTitle = eventArgs.get_node().get_attributes().getAttribute('PageTitle');\r\n    CmsUrlWebEditor.selectedUrl = eventArgs.get_node().get_attributes().getAttribute('PageUrlResolved');\r\n}\r\n";
                this.container.Tree.OnClientNodeClicking = "SelectValue";
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "selectedValue", script, true);
            }
        }
        void tree_NodeExpand(object sender, Telerik.Web.UI.RadTreeNodeEventArgs e)
        {
            // Reloads the expanded node's children from the site map each time the node expands.
            this.LoadNodes(e.Node);
        }
        /// <summary>
        /// Used when no template file is found; it adds nothing, so the container holds no tree.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                //use default layout
            }
        }
        public class SiteMapContainer : GenericContainer<CmsUrlWebEditor>
        {
            private RadTreeView tree;
            public SiteMapContainer(CmsUrlWebEditor owner) : base(owner)
            {
            }
            public RadTreeView Tree
            {
                get
                {
                    // Looked up once among the container's controls and cached for later reads.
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
