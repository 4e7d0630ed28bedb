/*
 * Wraps one CMS control on an editing page in a chrome of drop targets, a title bar with edit and
 * delete actions, and a preview of the control. CreateChildControls first resolves the title, then
 * builds the chrome and calls RenderControl. RenderControl prefers design-time HTML from a
 * DesignerHost found in the request items and falls back to loading the live control; failures
 * become text and are remembered per control ID. OnPreRender then registers client script that
 * passes the element IDs to controlManager and overlayUI. Deleting raises ControlDeleting, and the
 * IContainer members let a designer host site a single component here.
 */
using System;
using System.Collections.Generic;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing.Design;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;

using Telerik.Cms;

using Telerik.Cms.Hosting;
using Telerik.Cms.Web;
using Telerik.Framework;

using Telerik.Cms.Resources;
namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:ControlDesigner runat=server></{0}:ControlDesigner>")]
    [DefaultProperty("Text")]
    public class ControlDesigner : CompositeControl, IContainer, IPostBackEventHandler
    {
        /// <summary>
        /// Inline style that RenderWithHost looks for in design-time HTML; output containing it is
        /// replaced by a message naming the control type.
        /// </summary>
        private const string designStyle = "font:messagebox;color:buttontext;background-color:buttonface;border: solid 1px;border-top-color:buttonhighlight;border-left-color:buttonhighlight;border-bottom-color:buttonshadow;border-right-color:buttonshadow";
        public event EventHandler<ControlDeletingEventArgs> ControlDeleting;
        /// <summary>
        /// Set by SetTitle when the control type cannot be resolved. CreateChildControls then
        /// paints the title red and disables the edit link.
        /// </summary>
        bool errorLoading = false;
        string title;
        string description;
        HtmlGenericControl container;
        /// <summary>
        /// The CMS record being designed. When it is null, there is no name-based title, no
        /// preview, no edit link and no controlManager registration.
        /// </summary>
        Telerik.Cms.ICmsWebControl cmsControl;
        /// <summary>
        /// The instance being shown, from the designer host or the live loaded control. It is also
        /// the single component the IContainer members expose.
        /// </summary>
        Control controlToRender;
        HtmlGenericControl titleCtrl;
        /// <summary>
        /// Maps a control ID to the message of the exception its rendering threw, so a later
        /// RenderControl call on this instance shows the message instead of retrying.
        /// </summary>
        Dictionary<Guid, string> ctrlErrors;

        /// <summary>
        /// Created in CreateChildControls before RenderControl, which fills in its HRef once a
        /// control is loaded.
        /// </summary>
        HtmlAnchor editCtrlCmd;
        
        public ControlDesigner() { }
        public ControlDesigner(Telerik.Cms.ICmsWebControl cmsControl) 
        {
            //do not remove, link controls aren't persisted in .ascx controls and render errors
            this.cmsControl = cmsControl;
        }
        /// <summary>
        /// Read by CmsControlDesigner to put the control ID into its empty-content edit link.
        /// </summary>
        internal Telerik.Cms.ICmsWebControl ControlLink
        {
            get { return cmsControl; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Only the ID is written, so the outer div carries no class or style of its own.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Ordinal and ID are read only when a control is set.
            string script = string.Empty;
            if (cmsControl != null)
                script = string.Format("controlManager.AddControl('{0}', '{1}', {2}, '{3}', '{4}');\r\n",
                    this.ClientID, this.titleCtrl.ClientID, cmsControl.Ordinal, cmsControl.ID, cmsControl.ContainerID);
            script += string.Format("overlayUI.AddControl('{0}');\r\n", this.container.ClientID);
            // Keyed by ClientID, so each designer on the page registers its own startup call. The
            // script uses titleCtrl and container, which exist only after CreateChildControls.
            this.Page.ClientScript.RegisterStartupScript(typeof(ControlDesigner), this.ClientID, script, true);
        }
        protected override void CreateChildControls()
        {
            // The call order sets the markup: drop target above, then the wrapper with title bar,
            // preview and transparent back layer, then drop target below.
            AddDropTarget(true);
            container = new HtmlGenericControl("div");
            container.Attributes.Add("class", "controlWrapper");
            container.ID = "cnt";

            this.Controls.Add(container);

            // Must run before the title span is filled and before errorLoading is checked, since
            // it sets title, description and errorLoading.
            SetTitle();

            titleCtrl = new HtmlGenericControl("div");
            titleCtrl.ID = "title";
            titleCtrl.Attributes.Add("class", "ControlTitle");
            container.Controls.Add(titleCtrl);

            HtmlGenericControl ltext = new HtmlGenericControl("span");
            ltext.ID = "ltext";
            ltext.Attributes.Add("class", "controlName");
            if (errorLoading)
            {
                titleCtrl.Style.Add(HtmlTextWriterStyle.BackgroundColor, "red");
            }
            ltext.InnerText = title;
            if (!string.IsNullOrEmpty(description))
            {
                ltext.Attributes.Add("title", description);
            }
            titleCtrl.Controls.Add(ltext);

            HtmlGenericControl lcommands = new HtmlGenericControl("span");
            lcommands.Attributes.Add("class", "controlActions");
            titleCtrl.Controls.Add(lcommands);


            editCtrlCmd = new HtmlAnchor();
            editCtrlCmd.Title = Telerik.Cms.Resources.Messages.Edit;
            editCtrlCmd.InnerText = Telerik.Cms.Resources.Messages.Edit;
            editCtrlCmd.Attributes.Add("class", "edit");
            // Disabled up front; RenderControl later sets HRef only when a control was loaded.
            if (cmsControl == null || this.errorLoading) editCtrlCmd.Disabled = true;

            editCtrlCmd.BypassModifiedMethod();
            lcommands.Controls.Add(editCtrlCmd);

            LinkButton delCtrlButton = new LinkButton();
            delCtrlButton.CausesValidation = false;
            delCtrlButton.CommandName = "Delete";
            delCtrlButton.CssClass = "delete";
            delCtrlButton.ToolTip = Telerik.Cms.Resources.Messages.Delete;
            delCtrlButton.Command += new CommandEventHandler(Button_Command);
            // A confirm that returns false cancels the postback, so Button_Command runs only after
            // the user agrees.
            delCtrlButton.Attributes["onclick"] = "return confirm('" + Telerik.Cms.Resources.Messages.AreYouSureControl + "');";
            delCtrlButton.BypassModifiedMethod();
            lcommands.Controls.Add(delCtrlButton);

            HtmlGenericControl iconX = new HtmlGenericControl("strong");
            iconX.InnerText = Telerik.Cms.Resources.Messages.Delete;

            delCtrlButton.Controls.Add(iconX);

            // Adds the preview into the wrapper after the title bar and before the back layer.
            RenderControl();

            HtmlGenericControl backCnt = new HtmlGenericControl("div");
            backCnt.Attributes.Add("class", "transparentBack");
            container.Controls.Add(backCnt);
            AddDropTarget(false);
        }

        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case ("Delete"):
                    // With no control link there is nothing to delete, so the event is not raised.
                    if (this.cmsControl != null)
                    {
                        OnControlDeleting(new ControlDeletingEventArgs(this.cmsControl));
                    }
                    break;
            }
        }
        public void RaisePostBackEvent(string eventArgument)
        {
            switch (eventArgument)
            {
                case ("Refresh"):
                    break;
            }

        }

        private void AddDropTarget(bool above)
        {
            HtmlGenericControl target = new HtmlGenericControl("div");
            target.Attributes.Add("class", "cmsCtrlTarget");
            // trga marks the target above the wrapper and trgb the one below.
            target.ID = above ? "trga" : "trgb";
            this.Controls.Add(target);
        }
        private void RenderControl()
        {
            if (cmsControl != null)
            {
                try
                {
                    // A control that failed before on this instance shows its stored message
                    // without being rendered again.
                    if (ctrlErrors != null && ctrlErrors.ContainsKey(cmsControl.ID))
                    {
                        container.Controls.Add(new LiteralControl(ctrlErrors[cmsControl.ID]));
                    }
                    else
                    {
                        bool rendered = false;
                        // .ascx controls skip the designer host and are loaded live; other
                        // controls try the host only when the UnmanagedCode permission is granted.
                        if (!cmsControl.IsAscx)
                        {
                            SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                            if (SecurityManager.IsGranted(sp))
                            {
                                try
                                {
                                    // A SecurityException leaves rendered false, so the live
                                    // control is loaded below.
                                    rendered = RenderWithHost();
                                }
                                catch (SecurityException)
                                {
                                } //when the .ascx control uses controls that instrument the page.
                            }
                        }
                        if (!rendered)
                        {
                            // Fallback when the host path was skipped, found no host, or had no
                            // designer for the control.
                            controlToRender = Telerik.Cms.CmsHelper.LoadWebControl(cmsControl, this.Page);
                            try
                            {
                                // On a postback, an ArgumentException from System.Web.Extensions
                                // while adding the control is answered by redirecting to the same
                                // raw URL, which drops the posted data. Any other
                                // ArgumentException is thrown again.
                                container.Controls.Add(controlToRender);
                            }
                            catch (ArgumentException ex)
                            {
                                // __EVENTTARGET is not valid. It must be an ID-based reference to a valid form control.
                                if (this.Page != null && this.Page.IsPostBack && ex.Source == "System.Web.Extensions") this.Page.Response.Redirect(this.Page.Request.RawUrl);
                                else throw ex;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Removes a partly added control so only the error text remains, then records
                    // the message. The recorded entry makes later calls take the first branch.
                    if (container.Controls.Contains(controlToRender))
                        container.Controls.Remove(controlToRender);
                    container.Controls.Add(new LiteralControl(ex.Message));
                    if (ctrlErrors == null) ctrlErrors = new Dictionary<Guid, string>();
                    ctrlErrors.Add(cmsControl.ID, ex.Message);
                }
                // Runs even after an error, since controlToRender can still be set from the failed
                // attempt.
                if (controlToRender != null)
                {
                    string pagequery = "&sfpageid=";
                    CmsPageBase cmsPage = this.Page as CmsPageBase;
                    if (cmsPage != null && cmsPage.CmsPage != null) pagequery += cmsPage.CmsPage.ID.ToString();
                    // Example: control ID g, loaded control ID c1 and CMS page ID p give
                    // LowerAdminPath + CtrlProps.aspx?sfctrlid=g&sfdefclid=c1&sfpageid=p. Outside
                    // a CmsPageBase page, the sfpageid value is empty.
                    string url = Telerik.Cms.Web.UrlHelper.LowerAdminPath + "CtrlProps.aspx?sfctrlid=" + cmsControl.ID.ToString() + "&sfdefclid=" + controlToRender.ID + pagequery;
                    url = Telerik.Cms.Web.UrlHelper.ResolveLanguageUrl(url);
                    editCtrlCmd.HRef = "javascript:controlManager.EditControl('" + url + "')";
                }
            }
        }
        /// <summary>
        /// Returns false when no DesignerHost is stored in the request items under "cmshost", or when
        /// the host has no designer for the control (as under Mono); the live control is shown then.
        /// </summary>
        private bool RenderWithHost()
        {
            // The host is whatever the request stored under cmshost; the cast throws if that item
            // holds another type.
            DesignerHost host = (DesignerHost)System.Web.HttpContext.Current.Items["cmshost"];
            if (host != null)
            {
                controlToRender = host.CreateComponent(cmsControl, this.Page);
                System.Web.UI.Design.ControlDesigner cd = (System.Web.UI.Design.ControlDesigner)host.GetDesigner(controlToRender);
                if (cd == null)
                    return false;
                string designTimeHtml;
                try
                {
                    // Designer failures become the preview text instead of propagating.
                    designTimeHtml = cd.GetDesignTimeHtml();
                }
                catch (Exception ex)
                {
                    designTimeHtml = ex.Message;
                }
                LiteralControl designTimeText = new LiteralControl(designTimeHtml);
                // Priority: the empty-control message, then the unset-image message, then the
                // replacement for the generic placeholder; otherwise the designer's own HTML
                // stays.
                if (controlToRender is IEmptyControl && ((IEmptyControl)controlToRender).IsEmpty)
                {
                    designTimeText.Text = ((IEmptyControl)controlToRender).SetEmptyControlDefaultMessage();
                }
                else if (controlToRender is System.Web.UI.WebControls.Image)
                {
                    if (((System.Web.UI.WebControls.Image)controlToRender).ImageUrl == string.Empty) designTimeText.Text = Telerik.Cms.Resources.Messages.SetImage;
                }
                else if (designTimeText.Text.Contains(designStyle))
                {
                    designTimeText.Text = string.Format(Telerik.Cms.Resources.Messages.SetControlDesignTimeMessage, controlToRender.GetType().Name);
                }
                // AJAX controls are shown live rather than as design-time text, so the text
                // computed above is discarded for them.
                if (controlToRender is IAjaxControl)
                {
                    container.Controls.Add(controlToRender);
                }
                else
                {
                    container.Controls.Add(designTimeText);
                }
                // True whenever a designer was found, even if its HTML was an error message.
                return true;
            }
            return false;
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            try
            {
                // An exception while rendering children writes its message in place of the rest;
                // markup written before the failure stays in the output.
                base.RenderChildren(writer);
            }
            catch (Exception ex)
            {
                writer.Write(ex.Message);
                return;
            }
        }

        private void SetTitle()
        {
            if (cmsControl != null)
            {
                Telerik.Cms.ICmsWebControl ctrl = cmsControl;
                if (ctrl.IsAscx)
                {
                    // Example: a TypeName of ~/Controls/News.ascx gives the title News.
                    title = System.IO.Path.GetFileNameWithoutExtension(ctrl.TypeName);
                }
                else
                {
                    try
                    {
                        if (ctrl.ControlType != null)
                        {
                            Type toolboxItemT = typeof(Telerik.Web.IToolboxItem);
                            System.ComponentModel.AttributeCollection attCollection = System.ComponentModel.TypeDescriptor.GetAttributes(ctrl.ControlType);
                            ToolboxItemAttribute toolboxItemA = (ToolboxItemAttribute)attCollection[typeof(ToolboxItemAttribute)];
                            // Uses the toolbox item type named by the control's
                            // ToolboxItemAttribute only if it implements Telerik.Web.IToolboxItem;
                            // otherwise the plain type name becomes the title.
                            if (toolboxItemA != null && toolboxItemT.IsAssignableFrom(toolboxItemA.ToolboxItemType))
                            {
                                Telerik.Web.IToolboxItem webCtrlToolboxItem;
                                // Prefers a constructor that takes the control type and passes it
                                // in; without one, the parameterless constructor is used.
                                System.Reflection.ConstructorInfo constructor = toolboxItemA.ToolboxItemType.GetConstructor(new Type[] { typeof(Type) });
                                if (constructor == null)
                                {
                                    webCtrlToolboxItem = (Telerik.Web.IToolboxItem)Activator.CreateInstance(toolboxItemA.ToolboxItemType);
                                }
                                else
                                {
                                    webCtrlToolboxItem = (Telerik.Web.IToolboxItem)Activator.CreateInstance(toolboxItemA.ToolboxItemType,
                                        new object[] { ctrl.ControlType });
                                }
                                title = webCtrlToolboxItem.DisplayName;
                                description = webCtrlToolboxItem.Description;
                            }
                            else
                            {
                                title = ctrl.ControlType.Name;
                            }
                        }
                        else
                        {
                            // An unresolved type marks the control as failing to load, which
                            // disables editing and colors the title.
                            title = Telerik.Cms.Resources.Messages.ErrorLodingControl;
                            errorLoading = true;
                        }
                    }
                    catch
                    {
                        // Any exception from the attribute lookup or from creating the toolbox
                        // item is treated like an unresolved type.
                        title = Telerik.Cms.Resources.Messages.ErrorLodingControl;
                        errorLoading = true;
                    }
                }
                if (!string.IsNullOrEmpty(ctrl.Name))
                {
                    // Example: a Name of Header and a title of News give Header - News; .ascx
                    // titles get the prefix too.
                    title = ctrl.Name + " - " + title;
                }
            }

        }

        protected void OnControlDeleting(ControlDeletingEventArgs e)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (ControlDeleting != null) ControlDeleting(this, e);
        }

        # region IContainer implementation
        public void Add(System.ComponentModel.IComponent component, string name)
        {
            // Holds at most one component; adding replaces the previous one.
            this.controlToRender = (Control)component;
            this.title = name;
        }
        
        public void Add(System.ComponentModel.IComponent component)
        {
            this.controlToRender = (Control)component;
        }

        public System.ComponentModel.ComponentCollection Components
        {
            get
            {
                // Returns a new one-item or empty collection on every read.
                return controlToRender != null ? new System.ComponentModel.ComponentCollection(new System.ComponentModel.IComponent[] { this.controlToRender }) : new System.ComponentModel.ComponentCollection(new System.ComponentModel.IComponent[] { });
            }
        }

        public void Remove(System.ComponentModel.IComponent component)
        {
            // Only the held instance clears the slot; any other component is ignored.
            if (component == this.controlToRender) this.controlToRender = null;
        }
        # endregion IContainer implementation
    }
}
