/*
 * Serves the in-place editor for a stored page or page template. OnPreInit loads the page named by
 * the request item, demands modify rights, and either reuses a staged copy locked by the current
 * user or checks one out. It then applies any template, theme or language change by redirect, and
 * picks the master page and theme. CreateChildControls puts a toolbar first in the form, moves the
 * rest of the form into a wrapper div, and wraps each content placeholder's controls in a
 * ZoneDesigner filled with template and staged controls. OnPreRender and Render emit scripts that
 * register the wrappers and zones with the client overlay, and a toolbar change rebuilds the
 * zones.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.FileManager.Configuration;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Web.Security;
using Telerik.Security.Permissions;
using Telerik.Cms.Security;
using System.ComponentModel;
using Telerik.Cms.Hosting;
using Telerik.Cms.Exceptions;
using System.Security.Permissions;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Resources;
using Telerik.Localization;
using Telerik.Security;
using Telerik.Web;
using Telerik.Framework.Web;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// Default Cms page
    /// </summary>
    [System.ComponentModel.Designer(typeof(CmsWebRootDesigner), typeof(IRootDesigner))]
    public class EditPage : CmsPageBase
    {
        #region Public members

        #region Properties

        /// <summary>
        /// Exposes the loaded page only when it is a site page; for a page template, which is not
        /// an ICmsPage, the getter returns null and the setter always throws.
        /// </summary>
        public override Telerik.Cms.ICmsPage CmsPage
        {
            get
            {
                if (this.cmsPage is ICmsPage)
                    return (ICmsPage)this.cmsPage;
                else
                    return null;
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        public override CmsPageMode PageMode
        {
            get
            {
                return CmsPageMode.Edit;
            }
        }

        /// <summary>
        /// Gets the name of the page.
        /// </summary>
        public string Name
        {
            get
            {
                // Builds child controls before reading the name, although the name itself comes
                // from the page object loaded in OnPreInit.
                this.EnsureChildControls();

                if (this.cmsPage != null)
                    return this.cmsPage.Name;
                else
                    // Template
                    return string.Empty;
            }
        }

        #endregion

        #endregion

        #region Private members

        #region Fields

        /// <summary>
        /// The stored page or template loaded in OnPreInit; it is either an ICmsPage or an
        /// IPageTemplate, and several members branch on which.
        /// </summary>
        private IPage cmsPage;
        /// <summary>
        /// The staged working copy being edited, either the copy already locked by the current user
        /// or the one returned by CheckOut; master page, theme, template and controls for the
        /// editor all come from it.
        /// </summary>
        private IStagedPage stgPage;

        /// <summary>
        /// Inserted as the form's first control in CreateChildControls; its skin selector feeds the
        /// overlay script and its change event rebuilds the zones.
        /// </summary>
        private ToolBar toolBar;

        /// <summary>
        /// Holds instance of the <see cref="DesignerHost"/>
        /// </summary>
        private DesignerHost host;

        /// <summary>
        /// Holds instance of <see cref="CmsManager"/>
        /// </summary>
        private CmsManager manager;

        /// <summary>
        /// Specifies the div element that holds all page content
        /// </summary>
        private HtmlGenericControl theWrapper;

        /// <summary>
        /// Specifies the div element that holds all the zones
        /// </summary>
        private HtmlGenericControl everything;

        /// <summary>
        /// Holds instances of all zones that are on the page
        /// </summary>
        Dictionary<string, ContentPlaceHolder> contentHolders;

        /// <summary>
        /// The list of all zone designers
        /// </summary>
        List<ZoneDesigner> zoneDesigners;

        /// <summary>
        /// A value that deterimines whether the controls collection is changed
        /// </summary>
        bool controlsCollectionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets an instance of <see cref="CmsManager"/>.
        /// </summary>
        private CmsManager Manager
        {
            get
            {
                // Created on first use and then reused; OnPreInit builds its own local manager
                // instead of this one.
                if (this.manager == null)
                    this.manager = new CmsManager();

                return this.manager;
            }
        }

        /// <summary>
        /// Gets list of all content holders in the page as 
        /// <seealso cref="ContentPlaceHolder"/>
        /// </summary>
        public Dictionary<string, ContentPlaceHolder> ContentHolders
        {
            get
            {
                // Null until CreateChildControls fills it from the master page's placeholders.
                return this.contentHolders;
            }
        }
        #endregion

        #region Methods

        #region Overrides

        #region Page life-cycle

        /// <summary>
        /// Master page and theme can only be set at this stage of the page life cycle, which is why
        /// the page lookup, lock handling and master and theme choice all happen here.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            // The designer host exists only with unrestricted ASP.NET hosting permission;
            // otherwise host stays null and later steps take their host-less branches.
            if (System.Security.SecurityManager.IsGranted(new AspNetHostingPermission(PermissionState.Unrestricted)))
            {
                ServiceContainer container = new ServiceContainer();
                container.AddService(typeof(INameCreationService), new NameService());

                host = new DesignerHost(container);

                // Stored in the request items under cmshost so other code in the same request can
                // reach it; Items.Add throws if that key is already present.
                HttpContext.Current.Items.Add("cmshost", this.host);

                host.Add(this);
            }

            // The page id must already be in the request items when this page runs; without it the
            // request ends with a 404.
            object remotePageID = HttpContext.Current.Items["cmspageid"];
            if (remotePageID == null)
                throw new HttpException(404, Resources.Messages.InvalidPageRequest);

            CmsManager manager = new CmsManager();
            this.cmsPage = manager.GetPage((Guid)remotePageID, true);
            // An id that matches no page throws instead of showing an empty editor.
            if (this.cmsPage == null)
                throw new InvalidOperationException(Messages.E0000);

            // Check if user has modify permission for the page
            if (this.cmsPage is ICmsPage)
            {
                // Only site pages are checked; templates get no demand. Demand throws when the
                // current user lacks modify rights on the page.
                PagePermission permission = new PagePermission((ICmsPage)this.cmsPage, CrudRights.Modify);
                permission.Demand();
            }

            // If a page template is created then the Template property of the staged page object returns null.
            // 1 - if page is locked and its modifier is the this person then load the page from the locked staging version
            if (this.cmsPage.Staged.Locked == true && this.cmsPage.Staged.Modifier.Equals(UserManager.GetCurrentUserName(), 
                                                                                         StringComparison.OrdinalIgnoreCase) == true)
            {
                this.stgPage = this.cmsPage.Staged;

                string themeName = Request["cmstheme"];
                string templateId = Request["cmstemplate"];
                // Either query value alone triggers a template change, and a missing theme becomes
                // an empty string.
                if (themeName != null || templateId != null)
                {
                    if (themeName == null)
                        themeName = string.Empty;

                    // A template value of none, or no template value at all, gives Guid.Empty; any
                    // other text must parse as a Guid or the constructor throws. For example,
                    // cmstheme=Blue alone sets Guid.Empty with theme Blue.
                    Guid newTemplateId = templateId != null && templateId != "none" ? new Guid(templateId) : Guid.Empty;

                    this.stgPage.SetTemplate(newTemplateId, themeName);

                    // The two parameters are removed before redirecting so the reloaded page does
                    // not apply the same change again.
                    HttpUrlQuery url = HttpUrlQuery.Current;
                    url.Remove("cmstheme");
                    url.Remove("cmstemplate");
                    Response.Redirect(CmsRequest.OriginalPath + url.ToString());
                }
                else if (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None &&
                         this.cmsPage is ICmsPage)
                {
                    // Language copying runs only when localization persistence is on and the page
                    // is a site page; the value must be an integer or int.Parse throws.
                    string langId = Request["cmslangid"];
                    if (langId != null)
                    {
                        int languageId = int.Parse(langId);
                        this.stgPage.CopyFromLanguage(languageId);

                        HttpUrlQuery url = HttpUrlQuery.Current;
                        url.Remove("cmslangid");
                        Response.Redirect(CmsRequest.OriginalPath + url.ToString());
                    }
                }
            }
            else
            {
                // 2 - try to lock page and if page is locked by someone then if page is page template then redirect to current url
                // and if page is cms page then redirect to main url of the page.
                try
                {
                    // Locks the page for the current user and returns its staged copy;
                    // PageLockedException means someone else holds the lock.
                    this.stgPage = this.cmsPage.Staged.CheckOut();
                }
                catch (PageLockedException)
                {
                    string redirectUrl;
                    if (this.cmsPage is ICmsPage)
                    {
                        // An absolute default URL is replaced by the resolved first entry of the
                        // page's URL list; a relative one is resolved as it is.
                        redirectUrl = ((ICmsPage)this.cmsPage).DefaultUrl.Url;
                        if (UrlPath.IsAbsolute(redirectUrl))
                        {
                            redirectUrl = UrlPath.ResolveUrl(((ICmsUrl)((ICmsPage)this.cmsPage).Urls[0]).Url);
                        }
                        else
                        {
                            redirectUrl = UrlPath.ResolveUrl(redirectUrl);
                        }
                    }
                    else
                    {
                        // A template is addressed by its HTML-encoded name followed by the
                        // template file extension.
                        redirectUrl = HttpUtility.HtmlEncode(((IPageTemplate)this.cmsPage).Name)
                                            + UrlHelper.TemplateExtension;
                    }
                    // Sends the user to a preview of the locked page instead of the editor;
                    // Redirect ends the request here.
                    Response.Redirect(redirectUrl +
                                 "?" +
                                 "cmspagemode" +
                                 "=preview");
                }
            }

            string masterFile;
            // Only a staged copy with a parent takes its master page (its own, else its template's);
            // otherwise the master file name stays empty and the placeholder master is used.
            if (this.stgPage.Parent != null)
                masterFile = string.IsNullOrEmpty(this.stgPage.MasterPage) && this.stgPage.Template != null ? this.stgPage.Template.MasterPage : this.stgPage.MasterPage;
            else
                masterFile = string.Empty; // The Edit.master will be used

            // An empty master name, and afterwards a master path with no file on disk, both fall
            // back to Dummy.master so the page can still load. The theme then comes from the
            // staged copy, else from its template, else stays unchanged.
            if (string.IsNullOrEmpty(masterFile))
                // Use the dummy master template to load the unfinished page
                this.MasterPageFile = UrlHelper.SitefinityRoot + "Dummy.master";
            else
                // Load the master page
                this.MasterPageFile = UrlHelper.MasterPageFolder + masterFile;


            // Check if master file exists. If not then dummpy master file should be used.
            if (!File.Exists(HttpContext.Current.Server.MapPath(this.MasterPageFile)))
                this.MasterPageFile = UrlHelper.SitefinityRoot + "Dummy.master";
            // Set theme for the page
            if (!string.IsNullOrEmpty(this.stgPage.Theme))
                this.Theme = this.stgPage.Theme;
            else if (this.stgPage.Template != null && !string.IsNullOrEmpty(this.stgPage.Template.Theme))
                this.Theme = this.stgPage.Template.Theme;

            // Set title for the edit page
            this.Title = string.Format(Messages.Edit_PageName, this.cmsPage.Name) + " - " + CmsHelper.ProductShortVersion;

            // Startup script that stops navigation inside the edited content: every anchor without
            // an allowDesignTime attribute and without one of the listed editor class names gets a
            // void href. The form's submit handler cancels submission while cmscancelsubmit is
            // true, so a post goes through only after some script sets it to false.
            string cancelScript = @"
var cmscancelsubmit = true;

SubmitHandler = function(e) {
	if (!e)
		var e = event;
	if (e.preventDefault && cmscancelsubmit)
		e.preventDefault();
	return cmscancelsubmit == false;
};

function RemoveNavigation(){
	var els = document.getElementsByTagName(""a"");
	for (i = 0; i < els.length; i++){
		var el = els[i];
		if (typeof(el.attributes[""allowDesignTime""]) == ""undefined""){
			if (el.className != ""edit"" && el.className != ""delete""
				&& el.className != ""CmsButLeft ok"" && el.className != ""CmsButLeft light""
				&& el.className != ""cmscclcmd"" && el.className != ""cmstoolbox"" && el.className != ""uplCtrl""
				&& el.className != ""nextHelpStep"")
				el.href = ""javascript:void(0)"";
		}
	}
	var form = document.forms[0];
	if (document.all && form.attachEvent){	
		form.attachEvent (""onsubmit"", SubmitHandler);
	} 
	else if (document.addEventListener){
        form.style.cursor = """";
        form.addEventListener(""submit"", SubmitHandler, false);
	}
}

RemoveNavigation();
";
            // Registered under a fixed key with script tags added, so it is emitted once per page.
            this.ClientScript.RegisterStartupScript(this.GetType(), "CancelNavigate", cancelScript, true);
            MonitorChanges.AssignLockedPagesScript(this, false, true, Messages.ChangesMessage, Messages.LockedPage);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The form is rearranged before a postback's view state is applied to it by position.
            this.EnsureChildControls();
            // Under Mono the toolbar's ScriptManager loads MicrosoftAjax.js after a list menu's
            // script and replaces the Sys that the menu starts with; a table menu needs no script.
            foreach (Menu menu in ControlHelper.GetChildControls(this, typeof(Menu)))
                menu.RenderingMode = MenuRenderingMode.Table;
        }

        /// <summary>
        /// The master page needs a server-side head, since Header is used directly for both
        /// stylesheets.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this.ClientScript.RegisterClientScriptResource(typeof(HelpBox),
                "Telerik.Cms.Web.UI.Resources.common.js");

            HtmlLink styleSheet = new HtmlLink();
            styleSheet.Href = this.ResolveUrl(UrlHelper.LowerAdminPath + "Themes/Default/PageEditor.css");
            styleSheet.Attributes.Add("rel", "stylesheet");
            styleSheet.Attributes.Add("type", "text/css");
            styleSheet.Attributes.Add("title", "Classic");
            this.Header.Controls.Add(styleSheet);

            styleSheet = new HtmlLink();
            styleSheet.Href = this.ResolveUrl(UrlHelper.LowerAdminPath + "Themes/Default/PageEditorOverlay.css");
            styleSheet.Attributes.Add("rel", "stylesheet");
            styleSheet.Attributes.Add("type", "text/css");
            styleSheet.Attributes.Add("title", "Overlay");
            this.Header.Controls.Add(styleSheet);

            // Starts the client overlay with the wrapper div, the zones div and the toolbar skin
            // selector's value and id; these controls exist only after CreateChildControls has
            // run.
            string script =
                string.Format(@"OverlayUI.Create('{0}', '{1}', '{2}', '{3}');
",
                            theWrapper.ClientID, everything.ClientID, toolBar.SelectSkin.SelectedValue, toolBar.SelectSkin.ClientID);

            this.ClientScript.RegisterStartupScript(this.GetType(), "overlay", script, true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // zoneDesigners stays null when LoadCmsControls stopped early for a site page without
            // a template, so no containers are registered.
            if (this.zoneDesigners != null)
            {
                string scriptBuffer = string.Empty;
                foreach (ZoneDesigner des in this.zoneDesigners)
                {
                    // bool.ToString gives True or False, which is lowered into a JavaScript
                    // literal; a zone holding two template controls yields
                    // overlayUI.AddContainer('<client id>', true);. Registering here, before
                    // base.Render, still gets the script into the output.
                    string hasMasterControls = (des.MasterControls.Count > 0).ToString().ToLower();
                    scriptBuffer += string.Format("overlayUI.AddContainer('{0}', {1});\r\n", des.ClientID, hasMasterControls);
                }

                this.ClientScript.RegisterStartupScript(this.GetType(), "containers", scriptBuffer, true);
            }

            base.Render(writer);
        }

        #endregion

        public override void ProcessRequest(HttpContext context)
        {
            try
            {
                // Only ArgumentException is intercepted; any other exception propagates unchanged.
                base.ProcessRequest(context);
            }
            catch (ArgumentException ex)
            {
                // Workaround for the ajax only exception thrown when user has performed an asynchronous
                // postback and he/she hasn't yet begun rendering or the resposne has been cleared because a redirect 
                // has been issued.
                this.OnAjaxError(ex, context);
            }
        }

        protected override void CreateChildControls()
        {
            // Placeholders are collected once; with a host present, its component names are passed
            // along to the lookup.
            if (this.contentHolders == null)
            {
                if (this.host != null)
                    this.contentHolders = CmsHelper.FindContentPlaceHolders(Master, host.ComponentNames);
                else
                    this.contentHolders = CmsHelper.FindContentPlaceHolders(Master);
            }

            this.toolBar = new ToolBar();
            // Subscribed so that any change of controls reported by the toolbar rebuilds the
            // zones.
            this.toolBar.ControlsCollectionChanged += new EventHandler<EventArgs>(toolBar_ControlsCollectionChanged);

            this.toolBar.ID = "toolBar";
            // Index 0 places the toolbar ahead of everything else, which the move loop below
            // relies on.
            this.Form.Controls.AddAt(0, this.toolBar);

            // The toolbar's mode follows the kind of stored item the staged copy belongs to.
            if (this.stgPage.Parent is ICmsPage)
                this.toolBar.DataMode = ToolBar.PageMode.CmsPage;
            else
                this.toolBar.DataMode = ToolBar.PageMode.PageTemplate;
            this.toolBar.StagedPage = this.stgPage;

            // Wrapping Div Element
            HtmlGenericControl wrapperdiv = new HtmlGenericControl("div");
            wrapperdiv.Attributes["class"] = "sf_wrapper";
            this.theWrapper = new HtmlGenericControl("div");
            this.theWrapper.ID = "theWrapper";
            this.theWrapper.Attributes.Add("class", "theWrapper");
            wrapperdiv.Controls.Add(theWrapper);

            // Move all but the tooblar to an internal wrapper
            // Index 1 is always the first control after the toolbar. Each Add removes that control
            // from Form.Controls, so the count shrinks until only the toolbar remains. For
            // example, with toolbar plus three controls, the loop runs three times.
            while (this.Form.Controls.Count > 1)
            {
                this.theWrapper.Controls.Add(this.Form.Controls[1]);
            }

            // Wrapper that holds zones
            this.everything = new HtmlGenericControl("div");
            this.everything.ID = "everything";
            this.everything.Attributes.Add("class", "everything");
            wrapperdiv.Controls.Add(everything);

            // Fills each placeholder with a zone designer and registers components; a true result
            // means at least one zone received no template or page controls, and the toolbox is
            // expanded then.
            bool addedCmsControls = LoadCmsControls();

            // The wrapper holding the moved content and the zones div goes back into the form
            // after the toolbar.
            this.Form.Controls.Add(wrapperdiv);

            this.toolBar.ExpandToolbox(addedCmsControls);

            #region Property sheets

            // Description and keywords become meta tags only for site pages and only when they are
            // not empty.
            ICmsPage cmsPage = this.cmsPage as ICmsPage;
            if (cmsPage != null)
            {
                if (!string.IsNullOrEmpty(cmsPage.Description))
                    this.Header.Controls.Add(CmsHelper.CreateMeta("Description", cmsPage.Description));

                if (!string.IsNullOrEmpty(cmsPage.Keywords))
                    this.Header.Controls.Add(CmsHelper.CreateMeta("Keywords", cmsPage.Keywords));
            }

            // Only meta controls are taken from the template and only non-meta controls from the
            // page itself, so the page's own meta entries are not added here.
            if (this.cmsPage.Template != null)
            {
                foreach (IHeaderControl ct in this.cmsPage.Template.HeaderControls)
                {
                    if (ct is HtmlMeta)
                        this.Header.Controls.Add(ct.LoadControl());
                }
            }

            if (this.cmsPage.HeaderControls.Count > 0)
            {
                Control ctrl;
                foreach (IHeaderControl ct in this.cmsPage.HeaderControls)
                {
                    ctrl = ct.LoadControl();
                    if (!(ctrl is HtmlMeta))
                        this.Header.Controls.Add(ctrl);
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Absorbs an ArgumentException raised by the Ajax extensions assembly; if that postback
        /// also changed the control set, the browser is redirected to the same raw URL for a full
        /// reload. Any other ArgumentException is rethrown.
        /// </summary>
        protected virtual void OnAjaxError(ArgumentException ex, HttpContext context)
        {
            if (ex.Source == "System.Web.Extensions")
            {
                // redirect the request as an non-ajax one.
                if (this.IsPostBack && this.controlsCollectionChanged)
                    context.Response.Redirect(context.Request.RawUrl);
                return;
            }

            throw ex;
        }

        private void toolBar_ControlsCollectionChanged(object sender, EventArgs e)
        {
            // Rebuilds the zones without registering components with the host, then flags the
            // change so OnAjaxError can force a reload.
            this.LoadCmsControls(false);
            this.controlsCollectionChanged = true;
        }

        /// <summary>
        /// Loads cms controls from page or template
        /// </summary>
        private bool LoadCmsControls()
        {
            return LoadCmsControls(true);
        }

        /// <summary>
        /// Builds one ZoneDesigner per placeholder from any designer already there, the template's
        /// controls and the staged page's controls, and returns whether any zone got none of them.
        /// </summary>
        private bool LoadCmsControls(bool registerComponents)
        {
            // A site page whose template is missing shows the no-template message instead of zones
            // and returns false, leaving zoneDesigners untouched.
            if (this.stgPage.Parent is ICmsPage && this.stgPage.Template == null)
            {
                string templatePath = UrlHelper.LowerAdminPath + "ControlTemplates/PageTemplates/NoTemplateEditPage.ascx";
                ITemplate no_template = ControlUtils.GetTemplate<NoTemplateTemplate>(templatePath);
                no_template.InstantiateIn(this);

                return false;
            }

            if (this.host != null)
            {
                // When components are not to be registered the host is suspended, and it stays
                // that way until the next call sets it again.
                this.host.Suspend = !registerComponents;
            }

            int alteredZonesCount = 0;
            this.zoneDesigners = new List<ZoneDesigner>();

            // Gives new designers the ids des0, des1 and so on, in placeholder order.
            var counter = 0;
            foreach (ContentPlaceHolder contentHolder in contentHolders.Values)
            {
                bool isZoneAltered = false;

                ZoneDesigner des = new ZoneDesigner();
                des.ID = "des" + counter++.ToString();
                des.ControlDeleting += new EventHandler<ControlDeletingEventArgs>(this.des_ControlDeleting);

                foreach (Control ctrl in contentHolder.Controls)
                {
                    // On a rebuild the placeholder already holds the designer from the previous
                    // pass; its id is kept and its template controls are handed to the new
                    // designer.
                    if (ctrl is ZoneDesigner)
                    {
                        ZoneDesigner masterDesigner = (ZoneDesigner)ctrl;
                        des.ID = masterDesigner.ID;
                        foreach (Control masterCtrl in masterDesigner.MasterControls)
                        {
                            des.AddControl(masterCtrl);
                        }
                    }
                    else
                    {
                        des.AddControl(ctrl);
                    }
                }

                // Clearing first leaves the new designer as the placeholder's only child.
                contentHolder.Controls.Clear();

                contentHolder.Controls.Add(des);

                this.zoneDesigners.Add(des);

                des.Text = contentHolder.ID;
                if (this.stgPage.Template != null)
                {
                    foreach (ICmsWebControl ctrl in this.stgPage.Template.Controls)
                    {
                        // Template controls match a placeholder by container id, ignoring case.
                        if (contentHolder.ID.Equals(ctrl.ContainerID, StringComparison.OrdinalIgnoreCase))
                        {
                            Control control = CmsHelper.LoadWebControl(ctrl, this);
                            // On a reload the unwrapped designer already brought this template control.
                            if (des.MasterControls.Exists(c => c.ID == control.ID))
                                continue;

                            if (this.host != null && !string.IsNullOrEmpty(control.ID))
                            {
                                host.ComponentNames.Add(control.ID.ToLower());
                            }

                            des.MasterControls.Add(control);

                            // A zone is counted once however many controls it receives; two
                            // template controls and one page control in one zone add 1.
                            if (!isZoneAltered)
                            {
                                alteredZonesCount++;
                                isZoneAltered = true;
                            }
                        }
                    }
                }

                foreach (ICmsWebControl ctrl in this.stgPage.Controls)
                {
                    if (contentHolder.ID.Equals(ctrl.ContainerID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Staged page controls match by container id the same way, ignoring case.
                        des.AddControl(ctrl);
                        if (!isZoneAltered)
                        {
                            alteredZonesCount++;
                            isZoneAltered = true;
                        }
                    }
                }
            }

            // For example, three placeholders of which two received controls give 2 < 3, which is
            // true.
            return alteredZonesCount < contentHolders.Count;
        }

        private void des_ControlDeleting(object sender, ControlDeletingEventArgs e)
        {
            // Forwards a deletion in a zone to the toolbar by control id.
            this.toolBar.DeleteControl(e.Control.ID);
        }

        #endregion

        #endregion

        #region Inner classes

        /// <summary>
        /// Built in place of the zones when a site page has no template: a heading with the
        /// deprecated-page text, then a list of three choices.
        /// </summary>
        private class NoTemplateTemplate : ITemplate
        {
            public void InstantiateIn(System.Web.UI.Control container)
            {
                HtmlGenericControl mess = new HtmlGenericControl("div");
                mess.Attributes.Add("class", "mess");
                container.Controls.Add(mess);

                HtmlGenericControl head = new HtmlGenericControl("p");
                head.Attributes.Add("class", "head");
                mess.Controls.Add(head);

                HtmlGenericControl strong = new HtmlGenericControl("strong");
                strong.InnerText = Messages.DeprecatedPage;
                head.Controls.Add(strong);

                head.Controls.Add(new LiteralControl(Messages.DeletedTemplate));

                HtmlGenericControl menu = new HtmlGenericControl("p");
                menu.InnerText = Messages.DoTheFollowing;
                mess.Controls.Add(menu);

                HtmlGenericControl create = new HtmlGenericControl("ul");
                mess.Controls.Add(create);

                HtmlGenericControl li = new HtmlGenericControl("li");
                li.InnerText = Messages.ChooseNewTemplate;
                create.Controls.Add(li);

                li = new HtmlGenericControl("li");
                li.InnerText = Messages.UploadOldMaster;
                create.Controls.Add(li);

                li = new HtmlGenericControl("li");
                li.InnerText = Messages.DeletePage;
                create.Controls.Add(li);
            }
        }

        #endregion
    }
}
