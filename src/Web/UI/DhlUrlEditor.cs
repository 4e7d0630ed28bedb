/*
 * Extends the CMS URL editor so it also reports dependent properties: "NavigateUrl" always mirrors
 * the editor's current Value, and "PageId" comes from the node selected in the site map tree when
 * there is one.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Resources;
using Telerik.Cms.Web.UI;
using Telerik.Web.UI;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Sitefinity Url editor for defining dynamic hypertext links.
    /// </summary>
    internal class DhlUrlEditor : CmsUrlWebEditor, IControlPropertyEditor
    {
        private Guid pageId;
        private string navigateUrl;
        private System.Web.UI.WebControls.CheckBox useAsDynLnk;

        private System.Collections.Generic.Dictionary<string, object> dependentProps;

        /// <summary>
        /// Gets the associated object properties.
        /// </summary>
        /// <value>The dependent properties.</value>
        public System.Collections.Generic.IDictionary<string, object> DependentProperties
        {
            get
            {
                if (this.dependentProps == null)
                {
                    this.dependentProps = new System.Collections.Generic.Dictionary<string, object>();
                    this.dependentProps.Add("PageId", this.pageId);
                    this.dependentProps.Add("NavigateUrl", this.navigateUrl);
                }
                // Before child controls exist the stored values are returned; afterwards each read
                // recomputes them from the tree and Value.
                if (this.ChildControlsCreated)
                {
                    this.SetDependentProperties(this.Value);
                }
                return this.dependentProps;
            }
        }

        private void SetDependentProperties(string linkUrl)
        {
            RadTreeNode selNode = this.Container.Tree.SelectedNode;
            if (selNode != null)
            {
                // selected site map node is the id of th site page at the server
                string mid = selNode.Value;
                // A non-GUID node value sets pageId to Guid.Empty; an empty value, or no selected
                // node, keeps the previous pageId, while navigateUrl still takes the current
                // Value.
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
                this.navigateUrl = this.Value;
            }
            else
            {
                this.navigateUrl = this.Value;
            }

            this.dependentProps["PageId"] = this.pageId;
            this.dependentProps["NavigateUrl"] = this.navigateUrl;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

    }
}
