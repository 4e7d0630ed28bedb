using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;
using Telerik.Cms.Security;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Localization;

using Telerik.Web.UI;

using Telerik.Security.Permissions;
using Telerik.Workflow;
using Telerik.Workflow.WebControls;


namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Represents the container for the content of the selected page.
    /// </summary>
    public class PageViewer : CompositeControl
    {
        private ITemplate viewTemplate;
        private ViewContainer viewCnt;

        /// <summary>
        /// Set only by the constructor that takes an editor; otherwise the PageEditor property
        /// fills it on first use from PageEditorID and keeps it.
        /// </summary>
        private PageEditorBase pageEditor;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PageViewer"/> class.
        /// </summary>
        public PageViewer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageViewer"/> class.
        /// </summary>
        /// <param name="pageEditor">The control that manages the viewer.</param>
        public PageViewer(PageEditorBase pageEditor)
        {
            this.pageEditor = pageEditor;
        }

        /// <summary>
        /// Gets or sets id of the control which operates the viewer.
        /// </summary>
        [Themeable(false)]
        [WebSysDescription("PageEditorID")]
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.DefaultValue("")]
        public virtual string PageEditorID
        {
            get
            {
                object o = ViewState["PageEditorID"];
                if (o != null)
                    return (string)o;
                return String.Empty;
            }
            set
            {
                ViewState["PageEditorID"] = value;
            }
        }  
        
        /// <summary>
        /// Gets the path to the view template file.
        /// </summary>
        public string ViewTemplatePath
        {
            get
            {
                if (ViewState["ViewTemplatePath"] != null)
                    return (string)ViewState["ViewTemplatePath"];
                // With no value in view state, the path comes from the handler configuration, so
                // changing the config affects every viewer that never set this property.
                return ConfigHelper.Handler.PageViewerTemplate;
            }
            set
            {
                ViewState["ViewTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Resolves the current page editor instance.
        /// </summary>
        private PageEditorBase PageEditor
        {
            get
            {
                // The lookup runs once; after it succeeds the cached editor is returned without
                // searching again.
                if (pageEditor == null)
                {
                    // An empty PageEditorID with no editor passed to the constructor is a setup
                    // error and throws, instead of returning null and failing later.
                    if (PageEditorID.Length > 0)
                    {
                        pageEditor = (PageEditorBase)ControlHelper.FindControl(this, PageEditorID);
                        if (pageEditor == null)
                            throw new InvalidOperationException(String.Format(Messages.NoPageEditorFound, PageEditorID));
                    }
                    else
                        throw new InvalidOperationException(Messages.PageEditorNotSet);
                }
                return pageEditor;
            }
        }


        #endregion


        #region ITemplate members

        /// <summary>
        /// Gets or sets the template for the page viewer.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(PageViewer)), System.ComponentModel.DefaultValue(null), System.ComponentModel.Browsable(false)]
        public ITemplate ViewTemplate
        {
            get { return viewTemplate; }
            set { viewTemplate = value; }
        }

        #endregion


        #region Navigation methods

        /// <summary>
        /// Called when a new page is selected for editing.
        /// </summary>
        /// <param name="page">The selected page.</param>
        /// <param name="canEdit">Indicates whether the current users may edit the selected page.</param>
        public void Select(IPage page, bool canEdit)
        {
            // The view container and its links must exist before any of them is configured below.
            EnsureChildControls();
            // If the page is neither a template nor a CMS page, the method only builds the
            // children and leaves the frame source and links unchanged.
            string url = "#";
            if (page is IPageTemplate)
            {
                // Templates are always treated as normal ASPX pages.
                IPageTemplate template = (IPageTemplate)page;
                // A template is shown through its own name plus the template extension, resolved
                // against the application root.
                url = UrlHelper.ResolveUrl("~/" + template.Name + UrlHelper.TemplateExtension);
                HyperLink newWindow = viewCnt.NewWindowLink;
                if (newWindow != null)
                    newWindow.Visible = false;
                // The template always has 'view' and 'edit' modes.
                string pathPrefix = url.IndexOf('?') == -1 ? "?" : "&";
                viewCnt.EditLink.NavigateUrl = url + pathPrefix + "cmspagemode" + "=edit";
                viewCnt.SetFrameSourceUrl(url + pathPrefix + "cmspagemode" + "=preview&locknavigation=true");
            }
            else if (page is ICmsPage)
            {
                ICmsPage p = (ICmsPage)page;

                // Group pages have no content of their own, so the frame shows a fixed admin view
                // page.
                if (p.PageType == CmsPageType.Group)
                {
                    url = UrlHelper.LowerAdminPath + "GroupPageView.aspx";
                }
                else if (p.PageType == CmsPageType.ExternalUrl)
                {
                    url = p.ExternalUrl;
                }
                else
                    url = p.DefaultUrl.Url;

                // Handle content pages and try opening the administered one first.
                if (p.PageType == CmsPageType.ContentPage)
                {
                    // Only content pages get the application-relative resolution before the general
                    // URL resolution.
                    url = Telerik.Web.UrlPath.ResolveUrl(UrlHelper.ResolveUrl(url));

                    // Help the navigation to administration using the page mode parameter.
                    viewCnt.EditLink.Visible = canEdit;

                    if (viewCnt.InfoText != null)
                        ((Control)viewCnt.InfoText).Visible = false;

                    // The same "?" or "&" choice as for templates, so the mode parameters never
                    // produce a second "?".
                    string pathPrefix = url.IndexOf("?") == -1 ? "?" : "&";
                    viewCnt.EditLink.NavigateUrl = url + pathPrefix + "cmspagemode" + "=edit";
                    viewCnt.SetFrameSourceUrl(url + pathPrefix + "cmspagemode" + "=preview&locknavigation=true");
                }
                else// The page view url should not be resolved and the edit links should be hidden
                {
                    // Group and external URLs are not passed through the application-relative
                    // resolution, only the general one.
                    url = Telerik.Web.UrlPath.ResolveUrl(url);
                    viewCnt.EditLink.Visible = false;

                    if (viewCnt.InfoText != null)
                    {
                        ((Control)viewCnt.InfoText).Visible = true;
                        viewCnt.InfoText.Text = (p.PageType == CmsPageType.ExternalUrl) ? Messages.Pages_ExternalPageInfo : Messages.Pages_GroupPageInfo;
                    }
                    viewCnt.SetFrameSourceUrl(url);
                }

                // Bypass the extra url resolving here because of the way query strings are handled.
                HyperLink newWindow = viewCnt.NewWindowLink;
                if (newWindow != null)
                    newWindow.NavigateUrl = url;

                // The language-version texts and the delete button apply only when localization
                // persistence is enabled.
                if (LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None)
                {
                    if (viewCnt.EditLinkText != null)
                        viewCnt.EditLinkText.Text = Messages.Pages_EditVersion;

                    IButtonControl btn = viewCnt.DeleteVersionButton;
                    if (btn != null)
                    {
                        bool showText = false;
                        // Deleting is offered only when another language version would remain, and
                        // only to users who hold delete rights on the page.
                        if (p.LanguageVersions.Count > 1)
                        {
                            PagePermission perm = new PagePermission(p, CrudRights.Delete);
                            if (perm.CheckDemand())
                                showText = true;
                        }
                        if (showText)
                        {
                            ((Control)btn).Visible = true;
                            // Text already set by a custom template is kept; only an empty button
                            // text gets the default with the page culture's native name.
                            if (String.IsNullOrEmpty(btn.Text))
                                btn.Text = String.Format(Messages.Pages_DeleteVersion, LocalizationHelper.GetPageCulture(p).NativeName);
                        }
                        else
                            ((Control)btn).Visible = false;

                    }
                }
            }
        }

        /// <summary>
        /// Initializes the workflow control - ensures that the correct commands will be displayed.
        /// </summary>
        /// <param name="page">The selected page.</param>
        public ApprovalStatus SetWorkflow(IPage page)
        {
            ApprovalStatus status = ApprovalStatus.None;
            // HasWorkflow runs the one-time workflow check, which needs the page editor to be
            // resolvable.
            if ((page is ICmsPage) && viewCnt.HasWorkflow)
            {
                WorkflowMenu workflowMenu = viewCnt.Workflow;
                workflowMenu.Visible = true;
                workflowMenu.DataSource = new Guid[] { ((ICmsPage)page).WorkflowID };
                workflowMenu.DataBind();
                // The suffix is cleared when the edit link is hidden, so Select must run before
                // this method for the check to see the current link state.
                if (workflowMenu is PageWorkflowMenu && !viewCnt.EditLink.Visible)
                    ((PageWorkflowMenu)workflowMenu).Sufix = String.Empty;
                WorkflowInstance wf = workflowMenu.GetWorkflow();
                // Without a workflow instance, the menu stays visible and the returned status
                // stays None.
                if (wf != null)
                {
                    //check rights
                    PageWorkflow activity = (PageWorkflow)wf.Activity;
                    status = activity.ApprovalStatus;
                    if (page is ISecured)
                    {
                        PagePermission perm = new PagePermission((ISecured)page);
                        // Each status shows the menu only to users who hold the matching right;
                        // any other status leaves the menu visible.
                        switch (activity.ApprovalStatus)
                        {
                            case ApprovalStatus.Draft:
                                workflowMenu.Visible = perm.CheckDemand(CrudRights.Modify);
                                break;
                            case ApprovalStatus.ForApproval:
                                workflowMenu.Visible = perm.CheckDemand(Cms.Security.PageRights.Approve);
                                break;
                            case ApprovalStatus.Approved:
                                workflowMenu.Visible = perm.CheckDemand(Cms.Security.PageRights.Publish);
                                break;
                        }
                    }
                }
            }
            return status;
        }


        #endregion


        #region Public members

        /// <summary>
        /// Gets the <see cref="HtmlControl"/> that hosts the viewer IFRAME.
        /// </summary>
        /// <value>An <see cref="HtmlControl"/> that hosts the iframe.</value>
        public HtmlControl IFrame
        {
            get
            {
                // Builds the children on first access, so callers may read the frame before
                // CreateChildControls has run.
                EnsureChildControls();
                return viewCnt.IFrame;
            }
        }

        /// <summary>
        /// Gets the link for editing the current page.
        /// </summary>
        public HyperLink EditPageLink
        {
            get
            {
                EnsureChildControls();
                return viewCnt.EditLink;
            }
        }

        /// <summary>
        /// Container of the content for the PageViewer.
        /// </summary>
        public class ViewContainer : GenericContainer<PageViewer>
        {
            private bool workflowChecked = false;
            private HtmlControl iframe;
            private HyperLink editLink, newWindowLink;
            private Control attentionBox;
            private ITextControl infoText;
            private IButtonControl deleteVersionButton;
            private ITextControl editLinkText;

            private WorkflowMenu workflowMenu;

            /// <summary>
            /// Initializes a new instance of the <see cref="PageViewer.ViewContainer"/> class.
            /// </summary>
            /// <param name="owner">The owner of the container.</param>
            public ViewContainer(PageViewer owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Gets the <see cref="HtmlControl"/> that displays the IFRAME's html body.
            /// </summary>
            public HtmlControl IFrame
            {
                get
                {
                    // Found controls are cached; a missing required control is not stored, so the
                    // lookup runs again on the next access.
                    if (iframe == null)
                        iframe = FindRequiredControl<HtmlControl>("viewport");
                    return iframe;
                }
            }

            /// <summary>
            /// Gets a <see cref="HyperLink"/> that opens the current selected page in a new browser.
            /// </summary>
            public HyperLink NewWindowLink
            {
                get
                {
                    // Optional control: this stays null if the template has no control with this
                    // ID, and callers must check for that.
                    if (newWindowLink == null)
                        newWindowLink = (HyperLink)FindControl(typeof(HyperLink), "newWindowLink", false);
                    return newWindowLink;
                }
            }

            /// <summary>
            /// Gets a <see cref="ITextControl"/> that displays additional info about the selected page.
            /// </summary>
            public ITextControl InfoText
            {
                get
                {
                    if (infoText == null)
                        infoText = (ITextControl)FindControl(typeof(ITextControl), "InfoText", false);
                    return infoText;
                }
            }

            /// <summary>
            /// Gets a link for calling the administration pages.
            /// </summary>
            public HyperLink EditLink
            {
                get
                {
                    // The last argument differs from the optional lookups of the other controls;
                    // all callers use the result without a null check.
                    if (editLink == null)
                        editLink = (HyperLink)FindControl(typeof(HyperLink), "editPage", true);
                    return editLink;
                }
            }

            /// <summary>
            /// Gets the text of the EditLink.
            /// </summary>
            public ITextControl EditLinkText
            {
                get
                {
                    if (editLinkText == null)
                        editLinkText = (ITextControl)FindControl(typeof(ITextControl), "editLinkText", false);
                    return editLinkText;
                }
            }

            /// <summary>
            /// Gets an <see cref="IButtonControl"/> that deletes the version of the selected page in the current culture.
            /// </summary>
            public IButtonControl DeleteVersionButton
            {
                get
                {
                    if (deleteVersionButton == null)
                        deleteVersionButton = (IButtonControl)FindControl(typeof(IButtonControl), "deleteVersionButton", false);
                    return deleteVersionButton;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the <see cref="WorkflowMenu"/> is included in the viewer.
            /// </summary>
            /// <value><c>true</c> if the workflow menu is included in the viewer; otherwise, <c>false</c>.</value>
            public bool HasWorkflow
            {
                get
                {
                    // The workflow lookup and the permission check run only once; after that this
                    // returns the cached answer.
                    CheckWorkflow();
                    return (workflowMenu != null);
                }
            }

            /// <summary>
            /// Gets a <see cref="WorkflowMenu"/> instance included in the viewer.
            /// </summary>
            /// <value>The workflow instance which operates on the page.</value>
            public WorkflowMenu Workflow
            {
                // This is null until HasWorkflow has been read, and also when workflow is not
                // supported.
                get { return workflowMenu; }
            }

            /// <summary>
            /// Gets a container control that displays the workflow menu. It is displayed only if the selected page is not the 
            /// published version.
            /// </summary>
            public Control AttentionBox
            {
                get
                {
                    if (attentionBox == null)
                        attentionBox = FindOptionalControl<Control>("attentionBox");
                    return attentionBox;
                }
            }

            /// <summary>
            /// Sets the URL of the <see cref="IFrame"/> html element to the specified value.
            /// </summary>
            /// <param name="url">The URL of the page shown in the viewer.</param>
            public void SetFrameSourceUrl(string url)
            {
                // Applies the general URL resolution again to whatever URL is passed in.
                IFrame.Attributes.Add("src", Telerik.Web.UrlPath.ResolveUrl(url));
            }

            /// <summary>
            /// Determines whether the viewer supports workflow actions over the selected page.
            /// </summary>
            private void CheckWorkflow()
            {
                // A negative result is also cached, so a menu added to the container after the
                // first check is never picked up.
                if (!workflowChecked)
                {
                    workflowMenu = FindOptionalControl<WorkflowMenu>("workflow");
                    if (workflowMenu != null)
                    {
                        // A menu present in the template is hidden and dropped when the editor or
                        // manager does not allow page workflow, so HasWorkflow then reports false.
                        if (!Owner.PageEditor.WorkflowSupported || !Owner.PageEditor.Manager.AllowPageWorkflow)
                        {
                            workflowMenu.Visible = false;
                            workflowMenu = null;
                        }
                    }
                    workflowChecked = true;
                }
            }
        }

        /// <summary>
        /// A default view template used when none is specified.
        /// </summary>
        private class DefaultViewTemplate : ITemplate
        {
            private PageViewer owner;

            public DefaultViewTemplate(PageViewer owner)
            {
                this.owner = owner;
            }

            #region ITemplate members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl tools = new HtmlGenericControl("div");
                tools.Attributes.Add("class", "pageTools");
                container.Controls.Add(tools);

                HtmlGenericControl div = new HtmlGenericControl("div");
                div.Attributes.Add("class", "commands");
                tools.Controls.Add(div);

                HyperLink editLink;
                // Uses the same conditions as CheckWorkflow, so the default layout creates the
                // workflow menu and attention box only when they would be used.
                if (owner.PageEditor.WorkflowSupported && owner.PageEditor.Manager.AllowPageWorkflow)
                {
                    HtmlGenericControl workflow = new HtmlGenericControl("div");
                    workflow.Attributes.Add("class", "workflow");
                    div.Controls.Add(workflow);

                    HtmlGenericControl toolTip = new HtmlGenericControl("div");
                    // The IDs "attentionBox", "workflow" and "editPage" must match the names
                    // ViewContainer looks up.
                    toolTip.ID = "attentionBox";
                    toolTip.Attributes.Add("class", "toolTip");
                    workflow.Controls.Add(toolTip);

                    HtmlGenericControl div2 = new HtmlGenericControl("div");
                    toolTip.Controls.Add(div2);

                    HyperLink toolTipClose = new HyperLink();
                    toolTipClose.Attributes.Add("href", "#");
                    toolTipClose.Attributes.Add("class", "min");
                    // The client ID is taken while the control is being built, so the script
                    // receives the ID it has at this point.
                    toolTipClose.Attributes.Add("onclick", "toggleToolTip('" + toolTip.ClientID + "')");
                    div2.Controls.Add(toolTipClose);

                    HtmlGenericControl tipText = new HtmlGenericControl("p");
                    tipText.InnerHtml = Messages.SaveAttention;
                    div2.Controls.Add(tipText);

                    PageWorkflowMenu wfm = new PageWorkflowMenu();
                    wfm.ID = "workflow";
                    workflow.Controls.Add(wfm);

                    editLink = new HyperLink();
                    editLink.ID = "editPage";
                    editLink.CssClass = "CmsButLeft editdark";
                    workflow.Controls.Add(editLink);
                    
                }
                else
                {
                    editLink = new HyperLink();
                    editLink.ID = "editPage";
                    editLink.CssClass = "CmsButLeft editdark";
                    div.Controls.Add(editLink);

                }

                HtmlGenericControl links = new HtmlGenericControl("div");
                links.Attributes.Add("class", "links");
                tools.Controls.Add(links);

                HtmlGenericControl span = new HtmlGenericControl("strong");
                span.InnerText = Messages.EditPage;
                span.Attributes.Add("class", "CmsButRight dark");
                editLink.Controls.Add(span);

                // The frame starts 1x1 and hidden; its size and display are set on the client
                // side.
                HtmlGenericControl iframe = new HtmlGenericControl("iframe");
                iframe.ID = "viewport";
                iframe.Style.Add(HtmlTextWriterStyle.Width, "1");
                iframe.Style.Add(HtmlTextWriterStyle.Height, "1");
                iframe.Style.Add(HtmlTextWriterStyle.Display, "none");
                iframe.Attributes.Add("name", "viewer");
                iframe.Attributes.Add("frameBorder", "0");
                iframe.Attributes.Add("scrolling", "true");
                container.Controls.Add(iframe);
            }

            #endregion
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Renders the opening HTML tag of the control; the viewer renders none.
        /// </summary>
        /// <param name="writer">The <see cref="HtmlTextWriter"/> that receives the rendered output.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Renders the closing HTML tag of the control; the viewer renders none.
        /// </summary>
        /// <param name="writer">The <see cref="HtmlTextWriter"/> that receives the rendered output.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Without a hosting page there is no client script manager, so no registration is
            // attempted.
            if (Page != null)
            {
                // Register the wrapper hooks for the viewer.
                string src = String.Format("cmsPageViewer.RegisterViewport(\"{0}\");\r\n", viewCnt.IFrame.ClientID);
                // The key is fixed per control type, so only one viewer per page registers its
                // viewport script.
                Page.ClientScript.RegisterStartupScript(GetType(), "pageViewer", src, true);
            }
            base.Render(writer);
        }

        protected override void CreateChildControls()
        {
            viewCnt = new ViewContainer(this);

            // A template from markup takes precedence; otherwise a template file is used only if
            // it exists on disk, and the built-in layout is the last resort.
            if (viewTemplate == null && Page != null)
            {
                string path = ViewTemplatePath;

                if (!String.IsNullOrEmpty(path) && File.Exists(Page.MapPath(path)))
                    viewTemplate = Page.LoadTemplate(path);
                else
                    viewTemplate = new DefaultViewTemplate(this);
            }
            viewTemplate.InstantiateIn(viewCnt);

            // Runs after InstantiateIn, because the button exists only once the template has
            // created it.
            IButtonControl btn = viewCnt.DeleteVersionButton;
            if (btn != null)
            {
                // Without localization persistence there are no language versions to delete, so
                // the button is hidden and no handler is attached.
                if (LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.None)
                    ((Control)btn).Visible = false;
                else
                    btn.Command += new CommandEventHandler(btn_Command);
            }

            // The command handler is attached only when the workflow menu is kept, so a hidden
            // menu triggers no refresh.
            if (viewCnt.HasWorkflow)
            {
                viewCnt.Workflow.Command += new CommandEventHandler(Workflow_Command);
            }
            // The container is added last, after the template content and event handlers are in
            // place.
            Controls.Add(viewCnt);
        }

        private void btn_Command(object sender, CommandEventArgs e)
        {
            // Delete the current language version.
            ICmsPage page = (PageEditor.GetSourcePage() as ICmsPage);
            if (page != null)
            {
                IPageContent version = null;

                // Find the version in current UI culture.
                foreach (IPageContent ver in page.LanguageVersions.Values)
                {
                    // The version to delete is the one whose language matches the page's current
                    // LangID.
                    if (page.LangID == ver.LangID)
                    {
                        version = ver;
                        break;
                    }
                }

                if (version != null)
                {
                    IPageContent next = null;
                    // With a single version nothing is left to switch to, so next stays null and
                    // the editor is refreshed instead of redirecting.
                    if (page.LanguageVersions.Count > 1)
                    {
                        // Rely on the culture fallback and select the appropriate version.
                        if (CmsSiteMap.UseCultureFallback)
                        {
                            CultureInfo culture = CultureInfo.GetCultureInfo(version.LangID);
                            // Walks up the parent chain of a specific culture; the first parent is
                            // always tried. Example: de-AT tries de, then stops because the next
                            // parent is invariant.
                            if (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture))
                            {
                                culture = culture.Parent;
                                do
                                {
                                    // The default culture is stored under the invariant LCID, so
                                    // it is looked up with that key and not with its own.
                                    int lcid = LocalizationManager.DefaultCulture.Equals(culture) ? CultureInfo.InvariantCulture.LCID : culture.LCID;
                                    if (page.LanguageVersions.TryGetValue(lcid, out next))
                                        break;
                                    culture = culture.Parent;
                                }
                                while (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture));
                            }
                            // A fallback that resolves to the version being deleted is discarded.
                            if (next != null && version.LangID == next.LangID)
                                next = null;
                        }
                        if (next == null)
                        {
                            // Simply select the first one which is not the current version.
                            foreach (IPageContent ver in page.LanguageVersions.Values)
                            {
                                // The first other version found is kept as a candidate, and the
                                // loop stops early when it reaches the invariant version, which is
                                // preferred.
                                if (version.LangID != ver.LangID)
                                {
                                    next = ver;
                                    if (CultureInfo.InvariantCulture.LCID == ver.LangID)
                                        break;
                                }
                            }
                        }
                    }

                    // Delete the version and send user to the culture ui specific Pages.aspx.
                    page.DeleteLanguageVersion(version);
                    if (next != null)
                    {
                        // The admin page reselects the same page, in the URL of the culture of the
                        // version that remains.
                        string redirectTo = UrlHelper.LowerAdminPath + "pages.aspx?select=" + page.ID;
                        redirectTo = UrlHelper.ResolveLanguageUrl(redirectTo, LocalizationHelper.GetPageCulture(next));
                        // Redirect ends the current response, so no further processing follows on
                        // this request.
                        Page.Response.Redirect(redirectTo);
                    }
                    else
                        PageEditor.Refresh();
                }
            }
        }

        private void Workflow_Command(object sender, CommandEventArgs e)
        {
            // After a workflow command, the editor reloads so the status and the visible commands
            // are updated.
            this.PageEditor.Refresh();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The base pre-render runs first, so the menu's command count is available for the
            // check below.
            base.OnPreRender(e);
            if (viewCnt.AttentionBox != null)
            {
                // The save notice appears only right after a save (select and action=saved in the
                // query string) and only when workflow commands are available.
                if (viewCnt.HasWorkflow)
                    viewCnt.AttentionBox.Visible = !String.IsNullOrEmpty(Page.Request.QueryString["select"])
                        && !String.IsNullOrEmpty(Page.Request.QueryString["action"])
                        && Page.Request.QueryString["action"].Equals("saved", StringComparison.OrdinalIgnoreCase)
                        && viewCnt.Workflow.CommandsCount > 0;
                else
                    viewCnt.AttentionBox.Visible = false;
            }
        }

        #endregion

    }
}
