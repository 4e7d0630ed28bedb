/*
 * Shows the registered tools as a list and places the selected tool's control panel on the page.
 * The list comes from a layout template whose "listRepeater" is bound to the tools. The selected
 * index is kept in control state and can be overridden by a "tool" query-string value or by a
 * select button. The chosen tool's panel goes into a "controlPanelHolder" placeholder in the
 * naming container, and during prerender its title is copied into "titleLiteral".
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI
{
    public class ToolsList : CompositeControl
    {
        /// <summary>
        /// Position in Tools of the selected tool. It survives postbacks through control state and
        /// starts at 0.
        /// </summary>
        private int selectedIndex = 0;
        /// <summary>
        /// The selected tool's Title. Repeater items whose tool has this title get the "sel" class.
        /// </summary>
        private string selectedTool;

        private ITemplate layoutTemplate;
        private LayoutContainer layoutContainer;

        private IList<ITool> tools;
        private Control controlPanel;

        [TemplateContainer(typeof(ToolsList), BindingDirection.TwoWay), PersistenceMode(PersistenceMode.InnerProperty), DefaultValue((string)null), Browsable(false)]
        public virtual ITemplate LayoutTemplate
        {
            get
            {
                return this.layoutTemplate;
            }
            set
            {
                this.layoutTemplate = value;
            }
        }

        /// <summary>
        /// Copies the registered tools into a list once per control instance, so indexes stay
        /// stable for the rest of the request.
        /// </summary>
        private IList<ITool> Tools
        {
            get
            {
                if (this.tools == null)
                {
                    this.tools = new List<ITool>();
                    foreach (ITool tool in Telerik.ToolsManager.Tools.Values)
                    {
                        this.tools.Add(tool);
                    }
                }
                return this.tools;
            }
        }


        /// <summary>
        /// The empty begin and end tags mean no wrapper element is rendered around the children.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Without this registration, SaveControlState and LoadControlState are never
                // called.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override object SaveControlState()
        {
            // The index is boxed as an int, and LoadControlState casts it back.
            return this.selectedIndex;
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                this.selectedIndex = (int)savedState;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // A query-string name takes precedence and is matched case-insensitively against Name.
            // For example, "?tool=backup" selects a tool named "Backup". With no match, the index
            // from control state stays and selectedTool stays unset.
            string selectedToolName = this.Page.Request.QueryString["tool"];
            if (!string.IsNullOrEmpty(selectedToolName))
            {
                int i = 0;
                foreach (ITool tool in this.Tools)
                {
                    if (tool.Name.Equals(selectedToolName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.selectedIndex = i;
                        this.selectedTool = tool.Title;
                        break;
                    }

                    i++;
                }
            }
            else if (this.Tools.Count > 0)
            {
                // Skipped when no tools are registered, since index 0 does not exist then.
                this.selectedTool = this.Tools[this.selectedIndex].Title;
            }
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            this.layoutContainer = new LayoutContainer(this);
            // Without a LayoutTemplate an empty template is used, which adds nothing to the
            // container.
            if (this.layoutTemplate == null)
            {
                this.layoutTemplate = new DefaultLayoutTemplate();
            }
            this.layoutTemplate.InstantiateIn(this.layoutContainer);

            if (this.Tools.Count > 0)
            {
                if (this.NamingContainer != null)
                {
                    // The holder is looked up in the naming container, not inside this control.
                    // The cast throws if a control with that ID is not a PlaceHolder.
                    PlaceHolder controlPanelHolder = (PlaceHolder)this.NamingContainer.FindControl("controlPanelHolder");
                    if (controlPanelHolder != null)
                    {
                        // The selected tool builds its panel for the template control, and the
                        // panel replaces whatever the holder held.
                        this.controlPanel = this.Tools[this.selectedIndex].CreateControlPanel(this.TemplateControl);
                        controlPanelHolder.Controls.Clear();
                        controlPanelHolder.Controls.Add(this.controlPanel);
                    }
                }

                // The handler is attached before DataBind below, so every item passes through it.
                this.layoutContainer.ListRepeater.ItemDataBound += new RepeaterItemEventHandler(ListRepeater_ItemDataBound);
                this.layoutContainer.ListRepeater.DataSource = this.Tools;
            }

            this.Controls.Add(this.layoutContainer);
            // Binding runs even when there are no tools. In that case no DataSource was set and
            // the repeater has no items.
            this.layoutContainer.ListRepeater.DataBind();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The title is copied only when a panel was created and it is a ControlPanelBase. A
            // "titleLiteral" control must then exist in the naming container, or the assignment
            // fails.
            if ((this.Tools.Count > 0) && (this.controlPanel != null) && (this.NamingContainer != null))
            {
                PlaceHolder controlPanelHolder = (PlaceHolder)this.NamingContainer.FindControl("controlPanelHolder");
                if ((controlPanelHolder != null) && (this.controlPanel is Telerik.Web.ControlPanelBase))
                {
                    ITextControl titleLiteral = (ITextControl)this.NamingContainer.FindControl("titleLiteral");
                    titleLiteral.Text = (this.controlPanel as Telerik.Web.ControlPanelBase).Title;
                }
            }
        }

        /// <summary>
        /// Each item's select button gets its item index as the command argument, which
        /// SelectButton_Command parses back. The navigate link points to the current path with
        /// "?tool=" plus the tool's Name, which OnLoad matches on the next request.
        /// </summary>
        private void ListRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.DataItem != null)
            {
                ITool tool = (ITool)e.Item.DataItem;

                IButtonControl selectButton = (IButtonControl)e.Item.FindControl("slectButton");
                if (selectButton != null)
                {
                    selectButton.CommandArgument = e.Item.ItemIndex.ToString();
                    selectButton.Command += new CommandEventHandler(SelectButton_Command);
                    // Selection is matched by Title, so tools sharing a title are all marked.
                    if (selectedTool == tool.Title)
                    {
                        ((WebControl)selectButton).CssClass = "sel";
                    }
                }

                HyperLink navigateBtn = (HyperLink)e.Item.FindControl("navigateBtn");
                if (navigateBtn != null)
                {
                    navigateBtn.Text = tool.Name;
                    navigateBtn.NavigateUrl = this.Page.Request.Url.AbsolutePath + "?tool=" + tool.Name;
                    if (selectedTool == tool.Title)
                    {
                        navigateBtn.CssClass = "sel";
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilding the children puts the newly selected tool's panel into the holder within the
        /// same request, and control state keeps the index for the next postback.
        /// </summary>
        private void SelectButton_Command(object sender, CommandEventArgs e)
        {
            this.selectedIndex = int.Parse((string)e.CommandArgument);
            this.selectedTool = this.Tools[this.selectedIndex].Title;
            this.RecreateChildControls();
        }

        private class DefaultLayoutTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// Gives the template a naming scope. The repeater with ID "listRepeater" is looked up on
        /// first access and then cached.
        /// </summary>
        private class LayoutContainer : GenericContainer<ToolsList>
        {
            public LayoutContainer(ToolsList owner)
                : base(owner)
            {
            }

            private Repeater listRepeater;
            public Repeater ListRepeater
            {
                get
                {
                    if (this.listRepeater == null)
                    {
                        this.listRepeater = this.FindRequiredControl<Repeater>("listRepeater");
                    }
                    return this.listRepeater;
                }
            }
        }
    }
}
