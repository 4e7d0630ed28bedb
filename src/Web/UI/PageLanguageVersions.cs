/*
 * Renders a link that opens a hidden panel for copying another page version; the panel holds a
 * version drop-down and a cancel link. CreateChildControls always builds the built-in layout into
 * a LayoutContainer, and the List property lets callers fill the drop-down. OnPreRender then wires
 * both links to toggle the panel on the client and keeps the panel hidden until that happens.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Telerik.Cms;
using Telerik.Localization.WebControls;

namespace Telerik.Cms.Web.UI
{
    public class PageLanguageVersions : CompositeControl
    {
        /// <summary>
        /// Builds the copy link inside a span, then a div panel with a heading, a label tied to the
        /// drop-down, the drop-down itself and a cancel link; the IDs copyVersion, panel,
        /// pageVersions and closeButton are the ones LayoutContainer looks up.
        /// </summary>
        private class DefaultLayoutTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl menuDiv = new HtmlGenericControl("span");
                menuDiv.Attributes.Add("class", "copy");
                container.Controls.Add(menuDiv);
                HyperLink hlCopy = new HyperLink();
                hlCopy.CssClass = "cmscclcmd";
                hlCopy.ID = "copyVersion";
                hlCopy.Text = Resources.Messages.EditPage_CopyVersion;
                menuDiv.Controls.Add(hlCopy);

                HtmlGenericControl div = new HtmlGenericControl("div");
                div.ID = "panel";
                    div.Attributes.Add("class", "copyAnother");
                container.Controls.Add(div);
                HtmlGenericControl h3 = new HtmlGenericControl("h3");
                h3.InnerHtml = Resources.Messages.EditPage_CopyVersionFull;
                div.Controls.Add(h3);
                FieldLabel label = new FieldLabel();
                label.TargetID = "pageVersions";
                label.Text = Resources.Messages.EditPage_SelectVersion;
                div.Controls.Add(label);
                DropDownList dl = new DropDownList();
                dl.ID = "pageVersions";
                dl.CssClass = "pageVersions";
                div.Controls.Add(dl);
                HyperLink closeLink = new HyperLink();
                closeLink.ID = "closeButton";
                closeLink.CssClass = "cmscclcmd";
                closeLink.Text = Resources.Messages.Cancel;
                div.Controls.Add(closeLink);
            }

            #endregion
        }

        /// <summary>
        /// Finds each templated control once and caches it; the links and panel must exist, while
        /// the drop-down lookup is optional, so List can return null for a layout without it.
        /// </summary>
        private class LayoutContainer : GenericContainer<PageLanguageVersions>
        {
            #region Constructor

            public LayoutContainer(PageLanguageVersions owner)
                : base(owner)
            {
            }

            #endregion

            #region Properties

            private HyperLink copyVersion;
            public HyperLink CopyVersion
            {
                get
                {
                    if (this.copyVersion == null)
                    {
                        this.copyVersion = this.FindRequiredControl<HyperLink>("copyVersion");
                    }
                    return this.copyVersion;
                }
            }

            private HyperLink closeButton;
            public HyperLink CloseButton
            {
                get
                {
                    if (this.closeButton == null)
                    {
                        closeButton = this.FindRequiredControl<HyperLink>("closeButton");
                    }
                    return closeButton;
                }
            }

            private ListControl list;
            public ListControl List
            {
                get
                {
                    if (this.list == null)
                    {
                        this.list = this.FindOptionalControl<ListControl>("pageVersions");
                    }
                    return this.list;
                }
            }

            HtmlGenericControl panel;
            public HtmlGenericControl Panel
            {
                get
                {
                    if (panel == null)
                    {
                        panel = FindRequiredControl<HtmlGenericControl>("panel");
                    }
                    return panel;
                }
            }
            
            #endregion
        }

        private LayoutContainer container;
        private ITemplate layoutTemplate;

        public ListControl List
        {
            get
            {
                // Builds the child controls first, so the drop-down exists even when a caller
                // reaches it early in the page lifecycle.
                this.EnsureChildControls();
                return this.container.List;
            }
        }

        /// <summary>
        /// Suppressing the outer tag leaves only the layout markup in the page.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer) { }
        public override void RenderEndTag(HtmlTextWriter writer) { }
        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated call from adding a second container.
            this.Controls.Clear();
            this.container = new LayoutContainer(this);
            this.layoutTemplate = new DefaultLayoutTemplate();
            this.layoutTemplate.InstantiateIn(this.container);
            this.Controls.Add(this.container);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The script is read from embedded resources, with HelpBox naming the assembly that
            // holds it.
            this.Page.ClientScript.RegisterClientScriptResource(typeof(HelpBox), "Telerik.Cms.Web.UI.Resources.common.js");
            // ClientID is used because it is the id the panel carries in the rendered page; the
            // cancel link reuses the same URL, so both links call TogglePanel on the same panel.
            this.container.CopyVersion.NavigateUrl = "javascript:TogglePanel('" + this.container.Panel.ClientID + "');";
            this.container.CloseButton.NavigateUrl = this.container.CopyVersion.NavigateUrl;
            // Both links clear the client-side needToConfirm flag when clicked.
            this.container.CopyVersion.Attributes["onclick"] = "needToConfirm = false;";
            this.container.CloseButton.Attributes["onclick"] = "needToConfirm = false;";
            // The panel is written hidden on every render.
            this.container.Panel.Attributes.Add("style", "display:none");
        }
    }
}
