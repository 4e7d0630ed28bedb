/*
 * Builds the page editor's toolbox: a collapsible panel that lists the available controls grouped
 * by section, a drop-down of content zones, and buttons that add or move a control.
 * CreateChildControls builds the whole child tree, and OnPreRender then registers the stylesheet
 * and scripts and appends an inline startup script. Three hidden inputs carry the selected item,
 * target index and expanded state between browser and server. On postback, Button_Command reads
 * those inputs and calls the ToolBar found through ToolBarID, which BindToToolBar resolves once
 * and caches. A "Refresh" postback argument sends the browser back to the page's original URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Resources;
using Telerik.Cms.Security;
using Telerik.Web.UI;

using System.Web.UI.HtmlControls;
using Telerik.Cms.Web;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:ToolboxControls runat=server></{0}:ToolboxControls>")]
    public class Toolbox : CompositeControl, IPostBackEventHandler
    {
        /// <summary>
        /// One DropDownPanel per distinct section name, in the order sections are first met.
        /// GetPanel searches it by panel text.
        /// </summary>
        private List<DropDownPanel> panels = new List<DropDownPanel>();
        /// <summary>
        /// The expanded flag travels in this hidden input. Any non-empty value means expanded, and
        /// both Expanded and BuildJavaScript test only for emptiness.
        /// </summary>
        private HtmlInputHidden status;
        private HtmlGenericControl titlebar;
        private HtmlGenericControl controlsLoader;
        private HyperLink expandCollapseLink;
        private HtmlGenericControl expandPanel;
        private DropDownList zones;
        private ToolBar toolBar;
        /// <summary>
        /// The posted item value. AddControl passes it to the toolbar unchanged, while MoveControl
        /// parses it as a Guid, so it must be in Guid format for a move.
        /// </summary>
        private HtmlInputHidden selectedItem;
        /// <summary>
        /// The posted insertion index. An empty value means no index was given.
        /// </summary>
        private HtmlInputHidden targetIndex;

        #region Properties

        [WebSysDescription("ToolBarID")]
        [Category("Misc")]
        [DefaultValue("")]
        [Themeable(false)]
        public virtual string ToolBarID
        {
            get
            {
                // An unset value yields an empty string rather than null, so BindToToolBar can
                // test Length without a null check.
                object value = ViewState["ToolBarID"];
                if (value != null)
                {
                    return (string)value;
                }
                return string.Empty;
            }
            set
            {
                ViewState["ToolBarID"] = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue("")]
        [Themeable(false)]
        [WebSysDescription("EnablePanelDrag")]
        public virtual bool EnablePanelDrag
        {
            get
            {
                object value = ViewState["EnablePanelDrag"];
                // When nothing has been stored, panel dragging counts as enabled.
                return value != null ? (bool)value : true;
            }
            set
            {
                ViewState["EnablePanelDrag"] = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(false)]
        [Themeable(false)]
        [WebSysDescription("Expanded")]
        public virtual bool Expanded
        {
            get
            {
                // The status input is created only in CreateChildControls, so it must be ensured
                // first or status would be null here.
                this.EnsureChildControls();
                return !string.IsNullOrEmpty(this.status.Value);
            }
            set
            {
                this.EnsureChildControls();
                this.status.Value = value ? "ex" : "";
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        #endregion

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            // Falls back to the "addControls" class when no CssClass is set.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(CssClass) ? "addControls" : CssClass);
        }

        protected override void CreateChildControls()
        {
            // Removes children from any earlier build before the tree is rebuilt.
            Controls.Clear();
            titlebar = new HtmlGenericControl("div");
            titlebar.ID = "titlebar";
            titlebar.Attributes.Add("class", "titlebar");
            this.Controls.Add(titlebar);
            this.expandCollapseLink = new HyperLink();
            this.expandCollapseLink.Attributes.Add("class", "cmstoolbox");
            this.expandCollapseLink.ID = "expandCollapseLink";
            // Clicking the title link calls the client-side toolbox.Toggle instead of navigating.
            this.expandCollapseLink.NavigateUrl = "javascript:toolbox.Toggle();";
            this.expandCollapseLink.Text = Messages.Toolbox;
            this.expandCollapseLink.Controls.Add(new LiteralControl(Messages.Toolbox));
            this.expandCollapseLink.BypassModifiedMethod();
            titlebar.Controls.Add(this.expandCollapseLink);

            this.expandPanel = new HtmlGenericControl("div");
            this.expandPanel.ID = "controlsContainer";
            this.expandPanel.Attributes.Add("class", "cmsControlsContainer");
            Controls.Add(this.expandPanel);


            HtmlGenericControl label = new HtmlGenericControl("label");
            label.InnerText = Messages.Toolbox_Step1;
            this.expandPanel.Controls.Add(label);

            this.controlsLoader = new HtmlGenericControl("div");
            this.controlsLoader.ID = "controlsLoader";
            this.controlsLoader.Attributes.Add("class", "controlsLoader");
            this.expandPanel.Controls.Add(this.controlsLoader);

            // Counter gives each item element a unique id (e0, e1, ...) and opens only the first
            // item's panel. For example, items in sections A, B, A produce panels pnl0 (A) and
            // pnl1 (B) and elements e0, e1, e2, and only pnl0 is expanded.
            int counter = 0;
            foreach (KeyValuePair<string, CmsToolboxItem> entry in CmsHelper.ToolboxControls)
            {
                CmsToolboxItem item = entry.Value;
                // GetPanel adds new panels to controlsLoader, so controlsLoader must already exist
                // before this loop runs.
                DropDownPanel panel = this.GetPanel(item.Section);
                if (counter == 0)
                {
                    panel.Collapsed = false;
                }

                HtmlGenericControl tagElement = new HtmlGenericControl("div");
                tagElement.ID = "e" + counter;
                // The dictionary key is carried to the browser in a custom controlId attribute.
                tagElement.Attributes.Add("controlId", entry.Key);
                tagElement.Style.Add(HtmlTextWriterStyle.Cursor, "default");
                tagElement.Attributes.Add("class", "ControlItem");
                tagElement.InnerText = item.DisplayName;
                // A tooltip is added only when the item has a description.
                if (!string.IsNullOrEmpty(item.Description))
                {
                    tagElement.Attributes.Add("title", item.Description);
                }
                panel.Controls.Add(tagElement);

                counter++;
            }

            // The upload link appears only when the running code holds unrestricted reflection
            // permission.
            if (System.Security.SecurityManager.IsGranted(new System.Security.Permissions.ReflectionPermission(System.Security.Permissions.PermissionState.Unrestricted)))
            {
                HtmlAnchor anchor = new HtmlAnchor();
                anchor.Title = Messages.UploadControl;
                anchor.InnerText = Messages.UploadControl;
                anchor.Attributes.Add("class", "uplCtrl");
                anchor.HRef = "javascript:toolbox.UploadControl()";
                anchor.BypassModifiedMethod();
                this.expandPanel.Controls.Add(anchor);
            }

            FieldLabel l = new FieldLabel();
            l.Text = Messages.Toolbox_Step2;
            // TargetID ties this label to the zone drop-down, whose ID is set just below.
            l.TargetID = "addCtrl_zns";
            this.expandPanel.Controls.Add(l);


            this.zones = new DropDownList();
            this.zones.ID = "addCtrl_zns";
            this.expandPanel.Controls.Add(this.zones);
            // Zones are loaded here and may load again in OnPreRender. LoadZones clears the list
            // first, so a second call does not duplicate entries.
            this.LoadZones();

            l = new FieldLabel();
            l.Text = Messages.Toolbox_Step3;
            l.TargetID = "addCtrl";
            this.expandPanel.Controls.Add(l);


            Button addButton = new Button();
            addButton.OnClientClick = "cmscancelsubmit=false";
            addButton.ID = "addCtrl";
            addButton.CommandName = "AddControl";
            addButton.Text = Messages.Add;
            addButton.CssClass = "add";
            // Both buttons share one handler, which branches on CommandName.
            addButton.Command += new CommandEventHandler(this.Button_Command);
            addButton.BypassModifiedMethod();
            this.expandPanel.Controls.Add(addButton);


            Button moveButton = new Button();
            moveButton.ID = "moveCtrl";
            moveButton.CommandName = "MoveControl";
            // Hidden with display:none but still rendered and kept in the tree, so a postback from
            // it still raises its Command event.
            moveButton.Style.Add(HtmlTextWriterStyle.Display, "none");
            moveButton.Command += new CommandEventHandler(this.Button_Command);
            moveButton.BypassModifiedMethod();
            this.expandPanel.Controls.Add(moveButton);

            HtmlGenericControl toolboxFooter = new HtmlGenericControl("div");
            toolboxFooter.ID = "footer";
            toolboxFooter.Attributes.Add("class", "footer");
            this.Controls.Add(toolboxFooter);

            this.selectedItem = new HtmlInputHidden();
            this.selectedItem.ID = "sel";
            this.Controls.Add(this.selectedItem);

            this.targetIndex = new HtmlInputHidden();
            this.targetIndex.ID = "tIdx";
            this.Controls.Add(this.targetIndex);

            this.status = new HtmlInputHidden();
            this.status.ID = "status";
            this.Controls.Add(this.status);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // On a first request the list was filled while the toolbar was still being given its page.
            if (this.zones.Items.Count == 0)
                this.LoadZones();
            // Adding to Page.Header requires a server-side head element, because Header is null
            // without one.
            HtmlLink cssLink = new HtmlLink();
            cssLink.Href = this.ResolveUrl("~/Sitefinity/Admin/Themes/Default/AddControls.css");
            cssLink.Attributes.Add("rel", "stylesheet");
            cssLink.Attributes.Add("type", "text/css");
            this.Page.Header.Controls.Add(cssLink);

            // RegisterClientScriptResource emits each type and resource pair once per page,
            // however many times it is called.
            this.Page.ClientScript.RegisterClientScriptResource(typeof(HelpBox), "Telerik.Cms.Web.UI.Resources.common.js");
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Resources.controldesigner.js");
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Resources.toolbox.js");
            string appPath = VirtualPathUtility.AppendTrailingSlash(this.Page.Request.ApplicationPath);
            // The postback reference carries "Refresh" as its argument, which RaisePostBackEvent
            // recognises.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "create", string.Format("ControlManager.Create(\"{0}\", \"{1}\");\r\n", appPath, this.Page.ClientScript.GetPostBackEventReference(this, "Refresh")), true);
            // BuildJavaScript also sets the link title and panel display. It has to run here,
            // before rendering, and its literal is appended after the hidden inputs.
            this.Controls.Add(new LiteralControl(this.BuildJavaScript()));
        }

        private void LoadZones()
        {
            // Clearing first keeps repeated calls from duplicating zones.
            this.zones.Items.Clear();
            EditPage page = this.Page as Telerik.Cms.Web.EditPage;
            // BindToToolBar either returns true or throws, so a missing or unresolvable ToolBarID
            // raises an exception here rather than leaving the list empty.
            if (page != null && this.BindToToolBar() && this.toolBar.StagedPage != null)
            {
                // Zones are listed only when the staged page has a template or the toolbar is in
                // page-template mode. Each item shows the holder ID and uses its lower-case form
                // as the value, so "MainContent" gets the value "maincontent".
                if (this.toolBar.StagedPage.Template != null || this.toolBar.DataMode == ToolBar.PageMode.PageTemplate)
                {
                    foreach (Control placeHolder in page.ContentHolders.Values)
                    {
                        this.zones.Items.Add(new ListItem(placeHolder.ID, placeHolder.ID.ToLower()));
                    }
                }
            }
        }

        private string BuildJavaScript()
        {
            string collapseText = EnablePanelDrag ? Messages.Toolbox_CollapseDrag : Messages.Toolbox_Collapse;
            string expandText = Messages.Toolbox_Expand;

            // Adds the trailing slash by hand. For example, "/" stays "/" and "/site" becomes
            // "/site/".
            string appPath = this.Page.Request.ApplicationPath;
            if (!appPath.EndsWith("/"))
            {
                appPath = appPath + "/";
            }
            System.Text.StringBuilder script = new System.Text.StringBuilder();
            script.Append("<script language='JavaScript'>");

            // An empty status means collapsed: the link tooltip offers expanding, the container is
            // hidden, and the form gets class 'ex'. Otherwise the container is shown and the form
            // gets class 'coll'.
            if (string.IsNullOrEmpty(this.status.Value))
            {
                this.expandCollapseLink.Attributes.Add("title", this.Page.Server.HtmlEncode(expandText));
                this.expandPanel.Style.Add(HtmlTextWriterStyle.Display, "none");
                script.Append("document.forms[0].className = 'ex';");
            }
            else
            {
                this.expandCollapseLink.Attributes.Add("title", this.Page.Server.HtmlEncode(collapseText));
                this.expandPanel.Style.Add(HtmlTextWriterStyle.Display, "");
                script.Append("document.forms[0].className = 'coll';");
            }

            // The two texts are exposed to client script as global variables.
            script.AppendFormat("var expandText = \"{0}\";", expandText);
            script.AppendFormat("var collapseText = \"{0}\";", collapseText);
            // The drag flag is passed as the string "true" or "false", and the path keeps its
            // trailing slash.
            script.AppendFormat("ToolBox.Create(\"{0}\", \"{1}\", \"{2}\", \"{3}\");", this.ClientID, this.Page.ClientScript.GetPostBackEventReference(this, "Refresh"), EnablePanelDrag ? "true" : "false", appPath);
            script.Append("</script>");
            return script.ToString();
        }

        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "AddControl":
                    // Adding requires both a posted item and a selected zone. Without a posted
                    // index the item is added with no position; otherwise the index is parsed, and
                    // a non-numeric value makes int.Parse throw.
                    if (this.BindToToolBar() && !string.IsNullOrEmpty(this.selectedItem.Value) && !string.IsNullOrEmpty(this.zones.SelectedValue))
                    {
                        if (string.IsNullOrEmpty(this.targetIndex.Value))
                        {
                            this.toolBar.AddContol(this.selectedItem.Value, this.zones.SelectedValue);
                        }
                        else
                        {
                            this.toolBar.AddContol(this.selectedItem.Value, this.zones.SelectedValue, int.Parse(this.targetIndex.Value));
                        }
                    }
                    break;
                case "MoveControl":
                    // Without a posted index, the fixed value 100000 is passed as the target
                    // index.
                    int targetIndex = 100000;
                    if (!string.IsNullOrEmpty(this.targetIndex.Value))
                    {
                        targetIndex = int.Parse(this.targetIndex.Value);
                    }

                    // Unlike adding, moving does not check the zone, so an empty SelectedValue can
                    // be passed.
                    if (this.BindToToolBar() && !string.IsNullOrEmpty(this.selectedItem.Value))
                    {
                        this.toolBar.MoveControl(new Guid(this.selectedItem.Value), this.zones.SelectedValue, targetIndex);
                    }
                    break;
            }
        }

        #region IPostBackEventHandler Members

        public void RaisePostBackEvent(string eventArgument)
        {
            // Any other argument is ignored.
            if (eventArgument.Equals("Refresh"))
            {
                if (this.Page is CmsPageBase && System.Web.HttpContext.Current.Items["cmshost"] == null)
                {
                    // Redirects only on CmsPageBase pages where the request context has no
                    // "cmshost" item. Passing true ends the response at once.
                    this.Page.Response.Redirect(UrlHelper.GetOriginalUrl((CmsPageBase)this.Page), true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the panel whose Text equals the section name. Otherwise it creates one with an
        /// ID based on the current panel count (pnl0, pnl1, ...), puts it in controlsLoader and
        /// remembers it.
        /// </summary>
        private DropDownPanel GetPanel(string name)
        {
            foreach (DropDownPanel panel in this.panels)
            {
                if (panel.Text == name)
                {
                    return panel;
                }
            }
            DropDownPanel newPanel = new DropDownPanel();
            newPanel.CssClass = "cmstlbpnl";
            newPanel.ID = "pnl" + this.panels.Count;
            newPanel.Text = name;
            this.controlsLoader.Controls.Add(newPanel);
            this.panels.Add(newPanel);
            return newPanel;
        }


        /// <summary>
        /// Finds the toolbar on first use and caches it. The method throws
        /// InvalidOperationException when ToolBarID is empty or names no control, and the cast
        /// throws if the control found is not a ToolBar.
        /// </summary>
        private bool BindToToolBar()
        {
            if (this.toolBar == null)
            {
                if (this.ToolBarID.Length > 0)
                {
                    this.toolBar = (ToolBar)ControlHelper.FindControl(this, this.ToolBarID);
                    if (this.toolBar == null)
                    {
                        throw new InvalidOperationException(String.Format(Messages.NoToolBar, this.ToolBarID));
                    }
                    return true;
                }
                throw new InvalidOperationException(Messages.ToolBarNotSet);
            }
            return true;
        }
    }
}
