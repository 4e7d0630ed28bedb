/*
 * Builds the editing toolbar shown above a page or page template: a header with the page title or
 * template name, template and theme pickers, save, preview and cancel commands, an edit-mode
 * selector and an optional language-version list, followed by a Toolbox and a window manager for
 * the control property and upload dialogs. CreateChildControls branches on DataMode, so DataMode
 * has to be set before the child controls are built. The StagedPage setter calls
 * EnsureChildControls and then fills the pickers and title from the staged page. AddContol,
 * DeleteControl and MoveControl change the staged page and raise ControlsCollectionChanged. The
 * command buttons check in or undo the checkout, then redirect to an admin list.
 */
using System;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Web.UI.Design;

using Telerik.Security;
using Telerik.Workflow;
using Telerik.Cms;
using Telerik.Cms.Security;
using Telerik.Cms.Web;
using Telerik.Cms.Hosting;

using Telerik.Localization;
using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;

using Res = Telerik.Localization.LocalizationManager;

using Telerik.Web;
using Telerik.Web.UI;
using Telerik.Personalization;
using Nolics.Engine;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// ToolBar shown above a page or page template while it is being edited.
    /// </summary>
    [ToolboxData("<{0}:ToolBar runat=server></{0}:ToolBar>")]
    public class ToolBar : CompositeControl
    {
        /// <summary>
        /// Raised through OnControlsCollectionChanged after a control is added, removed or moved;
        /// EditControl does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> ControlsCollectionChanged;

        /// <summary>
        /// Decides which header controls CreateChildControls builds, how OnPreRender forms the
        /// preview link and which admin list Button_Command redirects to.
        /// </summary>
        public enum PageMode { CmsPage, PageTemplate };

        /// <summary>
        /// Backing field of StagedPage; Button_Command reads it directly for the Done command.
        /// </summary>
        private IStagedPage stagedPage;
        /// <summary>
        /// Within this class it is only written by LoadControlState and read by SaveControlState,
        /// so it round-trips unchanged through control state.
        /// </summary>
        bool isCallBack;
        /// <summary>
        /// Created lazily by the Manager property, one per toolbar instance.
        /// </summary>
        private CmsManager manager;
        PageTitle title;
        RadWindowManager winManager;
        RadWindow ctrlProps;
        RadWindow uplCtrls;
        HyperLink preview;
        DropDownList templates;
        DropDownList themes;
        Toolbox toolbox;

        /// <summary>
        /// Holds the template and theme pickers; OnPreRender hides it when the user lacks
        /// ModifyLayout rights on a CMS page.
        /// </summary>
        HtmlGenericControl desProp;
        PageMode pMode;

        [Browsable(false)]
        internal CmsManager Manager
        {
            get
            {
                // First access creates the manager; later calls reuse the same instance.
                if (this.manager == null)
                    this.manager = new CmsManager();

                return this.manager;
            }
        }

        #region UI styling
        HtmlGenericControl templateTitle;
        private Guid returnTemplate;
        [Browsable(false)]
        internal DropDownList SelectSkin
        {
            // Does not call EnsureChildControls, so it returns null until CreateChildControls has
            // run.
            get { return this.selectSkin; }
        }
        DropDownList selectSkin;
        Label sknLabel;

        /// <summary>
        /// Stays null unless localization persistence is enabled and DataMode is CmsPage; the
        /// StagedPage setter checks for that.
        /// </summary>
        PageLanguageVersions languageVersions;
        #endregion

        /// <summary>
        /// Represents the staged page object containing its controls.
        /// </summary>
        [Browsable(false)]
        public IStagedPage StagedPage
        {
            get
            {
                // Builds the child controls first, so callers such as AddContol or OnPreRender can
                // rely on them existing.
                this.EnsureChildControls();

                return this.stagedPage;
            }
            set
            {
                // The drop-downs, title and language list are only created in CreateChildControls,
                // so they must exist before they are bound below.
                this.EnsureChildControls();
                this.stagedPage = value;

                // Setting null only clears the field; the lists keep whatever items they already
                // had.
                if (stagedPage != null)
                {
                    // The templates drop-down is only created outside template mode, so binding it
                    // here in template mode would dereference null.
                    if (this.DataMode != PageMode.PageTemplate)
                    {
                        templates.DataSource = this.Manager.GetTemplates();
                        templates.DataBind();

                        // DataValueField is "ID", so the page's template ID string finds its item;
                        // if no item matches, nothing is marked selected. A page without a
                        // template gets a "none" entry at the top instead.
                        if (value.Template != null)
                        {
                            ListItem item = templates.Items.FindByValue(value.Template.ID.ToString());
                            if (item != null)
                                item.Selected = true;
                        }
                        else
                            templates.Items.Insert(0, new ListItem(Messages.NoTemplate, "none"));
                    }
                    
                    this.themes.DataSource = UrlHelper.GetThemes();
                    this.themes.DataBind();
                    // Inserted after DataBind because DataBind replaces the items and would drop
                    // an entry added earlier; the empty value stands for no theme.
                    this.themes.Items.Insert(0, new ListItem(Messages.NoTheme, String.Empty));

                    // Case-insensitive match on the theme name, stopping at the first hit; a null
                    // Theme matches nothing, so no item is marked selected.
                    foreach (ListItem item in this.themes.Items)
                    {
                        if (item.Value.Equals(this.stagedPage.Theme, StringComparison.OrdinalIgnoreCase))
                        {
                            item.Selected = true;
                            break;
                        }
                    }

                    if (DataMode == PageMode.CmsPage)
                    {
                        // PageTitle binds to a one-element array holding the staged page.
                        this.title.DataSource = new object[] { stagedPage };
                        this.title.DataBind();

                        if (this.languageVersions != null)
                        {
                            // In CmsPage mode the staged page's parent is cast to ICmsPage to read
                            // its language versions.
                            var pg = (ICmsPage)stagedPage.Parent;
                            // The list is shown only when the page has two or more language
                            // versions; otherwise it keeps the Visible = false set in
                            // CreateChildControls. Clearing first keeps repeated sets from piling
                            // up duplicate items.
                            if (pg.LanguageVersions.Count > 1)
                            {
                                this.languageVersions.Visible = true;
                                this.languageVersions.List.Items.Clear();
                                // The placeholder uses value "0", which keeps it apart from the
                                // LCID values added below.
                                var item = new ListItem(" -- select language version to copy from --", "0");
                                this.languageVersions.List.Items.Add(item);

                                foreach (var lang in pg.LanguageVersions.Values)
                                {
                                    // Skips the staged page's own language, so a version cannot be
                                    // copied onto itself.
                                    if (lang.LangID == stagedPage.LangID)
                                    {
                                        continue;
                                    }

                                    var cult = LocalizationHelper.GetPageCulture(lang);
                                    // Text is the culture's English name plus " version" and the
                                    // value is its LCID; for LCID 1031 this gives "German
                                    // (Germany) version" with value "1031".
                                    item = new ListItem(cult.EnglishName + " version", cult.LCID.ToString());
                                    this.languageVersions.List.Items.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        public PageMode DataMode
        {
            get { return this.pMode; }
            set { this.pMode = value; }
        }

        /// <summary>
        /// Dynamically Add a Control to a Content Place 
        /// </summary>
        /// <param name="controlName">Control to add</param>
        /// <param name="zoneId">Any Content Place Holder defined in the master page</param>
        /// <example>  
        /// toolbar.AddContol("~/Controls/ContactForm.ascx","ContentPlaceHolder2");
        /// </example>
        public void AddContol(string controlName, string zoneId) 
        {
            // Int32.MaxValue is the sentinel that AddContol reads as "append without an ordinal".
            this.AddContol(controlName, zoneId, Int32.MaxValue);
        }

        public void AddContol(string controlName, string zoneId, int ordinal)
        {
            // Does nothing when there is no staged page.
            if (StagedPage != null)
            {
                // Looks the control up among the toolbox entries by name; an entry carrying an
                // Exception is skipped silently and no event is raised.
                var itemInfo = CmsHelper.ToolboxControls[controlName];
                if (itemInfo.Exception == null)
                {
                    // Maps the given zone key to the ID of the matching content placeholder in the
                    // master page.
                    var phs = CmsHelper.FindContentPlaceHolders(this.Page.Master);
                    zoneId = phs[zoneId].ID;

                    string ctrlId = String.Empty;
                    // When a designer host is stored in the request items under "cmshost", its
                    // INameCreationService names the new control; otherwise ctrlId stays empty.
                    var designerHost = (DesignerHost)HttpContext.Current.Items["cmshost"];
                    if (designerHost != null)
                    {
                        var nameCreationService = (INameCreationService)designerHost.GetService(typeof(INameCreationService));
                        ctrlId = nameCreationService.CreateName(designerHost, itemInfo.GetItemType());
                    }

                    // An entry with no Url is added by its type; otherwise it is added by its Url.
                    if (String.IsNullOrEmpty(itemInfo.Url))
                    {
                        // With the sentinel ordinal the overload without an ordinal is used; any
                        // other value inserts at that position.
                        if (ordinal == Int32.MaxValue)
                        {
                            this.StagedPage.AddControl(zoneId, itemInfo.GetItemType(), ctrlId);
                        }
                        else
                        {
                            this.StagedPage.AddControl(zoneId, itemInfo.GetItemType(), ordinal, ctrlId);
                        }
                    }
                    else
                    {
                        if (ordinal == Int32.MaxValue)
                        {
                            this.StagedPage.AddControl(zoneId, itemInfo.Url, ctrlId);
                        }
                        else
                        {
                            this.StagedPage.AddControl(zoneId, itemInfo.Url, ordinal, ctrlId);
                        }
                    }

                    // Raised only after a control was actually added.
                    this.OnControlsCollectionChanged(EventArgs.Empty);
                }
            }
        }

        public void EditControl(Guid id) 
        {
            if (StagedPage != null) 
            {
                ICmsWebControl ctrl = null;

                // Linear scan of the staged controls, stopping at the first one whose ID equals
                // the given Guid.
                for (int i = 0; i < StagedPage.Controls.Count; i++)
                {
                    var item = StagedPage.Controls[i];

                    if (item.ID.Equals(id))
                    {
                        ctrl = item;
                        break;
                    }
                }
            }
        }

        public void DeleteControl(Guid id)
        {
            if (StagedPage != null)
            {

                // The event is raised whenever a staged page exists, whatever RemoveControl does
                // with the id.
                StagedPage.RemoveControl(id);
                OnControlsCollectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves the control to the given position in the given ContentPlaceHolder.
        /// </summary>
        public void MoveControl(Guid id, string containerId, int ordinal)
        {
            if (StagedPage != null)
            {
                // Maps the container key to the placeholder ID in the same way as AddContol, then
                // moves the control and notifies listeners.
                var phs = CmsHelper.FindContentPlaceHolders(this.Page.Master);
                containerId = phs[containerId].ID;
                StagedPage.MoveControl(id, containerId, ordinal);
                OnControlsCollectionChanged(EventArgs.Empty);
            }
        }

        public void ExpandToolbox(bool expand)
        {
            // Makes sure the Toolbox exists before its Expanded flag is set.
            this.EnsureChildControls();
            this.toolbox.Expanded = expand;
        }

        #region Overridden Members

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Falls back to the "CmsPageToolBar" class when CssClass is null or empty.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, String.IsNullOrEmpty(this.CssClass) ? "CmsPageToolBar" : this.CssClass);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Without a staged page the preview link gets no URL and the permission check is
            // skipped.
            if (this.StagedPage != null)
            {
                String url;

                switch (this.DataMode)
                {
                    case PageMode.PageTemplate:
                        IPage page = this.StagedPage.Parent;

                        // The template preview URL is the HTML-encoded template name plus the
                        // template extension, relative to the application root and followed by
                        // "?cmspagemode=preview".
                        url = HttpUtility.HtmlEncode(page.Name) + UrlHelper.TemplateExtension;
                        this.preview.NavigateUrl = "~/" + url + "?" + "cmspagemode" + "=preview";
                        this.templateTitle.InnerText = page.Name;
                        break;

                    default: 
                        ICmsPage cmsPage = (ICmsPage)this.StagedPage.Parent;

                        url = cmsPage.DefaultUrl.Url;
                        // When the page's default URL is absolute, the first entry of Urls is used
                        // instead; either URL is then language-resolved and made client-relative.
                        if (UrlPath.IsAbsolute(url))
                        {
                            url = UrlPath.ResolveUrl(UrlHelper.ResolveLanguageUrl(((ICmsUrl)cmsPage.Urls[0]).Url));
                        }
                        else
                        {
                            url = UrlPath.ResolveUrl(UrlHelper.ResolveLanguageUrl(url));
                        }

                        // Picks the separator for the preview flag: "/about.aspx" becomes
                        // "/about.aspx?cmspagemode=preview", while "/p.aspx?x=1" becomes
                        // "/p.aspx?x=1&cmspagemode=preview".
                        string sign = url.IndexOf("?") == -1 ? "?" : "&";
                        this.preview.NavigateUrl =url + sign + "cmspagemode" + "=preview";

                        // Relabels the empty-value entry that the StagedPage setter inserted at
                        // index 0; this relies on that setter having already run.
                        this.themes.Items[0].Text = Telerik.Cms.Resources.Messages.TemplateTheme;

                        // Without ModifyLayout rights on the page, the template and theme pickers
                        // are not rendered.
                        PagePermission p = new PagePermission(cmsPage, PageRights.ModifyLayout);

                        if (!p.CheckDemand())
                        {
                            this.desProp.Visible = false;
                        }

                        break;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Registration is required for ASP.NET to call LoadControlState and SaveControlState
            // on this control.
            if (this.Page != null)
                this.Page.RegisterRequiresControlState(this);
        }

        protected override void LoadControlState(object savedState)
        {
            // Expects the one-element array built by SaveControlState, with isCallBack at index 0.
            object[] ctlState = (object[])savedState;
            isCallBack = (bool)ctlState[0];
        }

        protected override object SaveControlState()
        {
            return new object[] {isCallBack};
        }

        #endregion

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            //Commands HEADER BEGINS
            HtmlGenericControl tbhdr = new HtmlGenericControl("div");
            // This header div collects the page info, commands, mode selector and language
            // versions; the Toolbox and window controls are added after it.
            tbhdr.Attributes.Add("class", "cmshdr");
            this.Controls.Add(tbhdr);

            HtmlGenericControl pginfo = new HtmlGenericControl("div");
            pginfo.Attributes.Add("class", "PagePropInfo");

            // Template mode shows the template name in a link that OnPreRender fills in; page mode
            // uses a PageTitle that the StagedPage setter binds.
            if (this.DataMode == PageMode.PageTemplate)
            {
                HtmlGenericControl templH = new HtmlGenericControl("div");
                templH.Attributes.Add("class", "PagesTitle");
                pginfo.Controls.Add(templH);

                this.templateTitle = new HtmlGenericControl("a");
                this.templateTitle.Attributes.Add("href", "#");
                MonitorChanges.BypassModifiedMethod(this.templateTitle);
                templH.Controls.Add(this.templateTitle);
            }
            else
            {
                this.title = new PageTitle();
                this.title.TextAlign = PageTitle.TextRender.Right;
                pginfo.Controls.Add(this.title);
            }

            tbhdr.Controls.Add(pginfo);

            this.desProp = new HtmlGenericControl("div");
            this.desProp.EnableViewState = false;
            this.desProp.Attributes.Add("class", "PageDesProp");
            pginfo.Controls.Add(this.desProp);

            if (this.DataMode != PageMode.PageTemplate)
            {
                HtmlGenericControl templ = new HtmlGenericControl("div");
                templ.Attributes.Add("class", "PageDesPropTemp");
                this.desProp.Controls.Add(templ);

                LabelHelpBox templLbl = new LabelHelpBox();
                templLbl.Text = Messages.IPageTemplate;
                // Refers to the drop-down created below with the ID "templates".
                templLbl.TargetID = "templates";
                templLbl.HelpBoxCssClass = "HelpBox";
                templLbl.AlternateText = Messages.aboutPageTemplates;
                templLbl.Controls.Add(new LiteralControl(Messages.HelpBoxTemplates));
                templ.Controls.Add(templLbl);

                // Binds the template Name as text and the template ID as value, which the
                // StagedPage setter relies on when it selects the current template.
                this.templates = new DropDownList();
                this.templates.CausesValidation = false;
                this.templates.ID = "templates";
                this.templates.DataTextField = "Name";
                this.templates.DataValueField = "ID";
                MonitorChanges.BypassModifiedMethod(this.templates);
                templ.Controls.Add(this.templates);
            }

            HtmlGenericControl them = new HtmlGenericControl("div");
            them.Attributes.Add("class", "PageDesPropTh");
            this.desProp.Controls.Add(them);

            LabelHelpBox themLlbl = new LabelHelpBox();
            themLlbl.Text = Messages.Theme;
            themLlbl.TargetID = "themes";
            themLlbl.HelpBoxCssClass = "HelpBox";
            themLlbl.AlternateText = Messages.AboutThemes;
            themLlbl.Controls.Add(new LiteralControl(Messages.HelpBoxThemes));
            them.Controls.Add(themLlbl);

            this.themes = new DropDownList();
            this.themes.CausesValidation = false;
            // The ID "themes" is what the label's TargetID above points to.
            this.themes.ID = "themes";
            MonitorChanges.BypassModifiedMethod(this.themes);
            them.Controls.Add(this.themes);

            // In template mode there is no templates list, so an empty string is passed; both
            // lists share one onchange script, e.g. toolbox.SetTheme('', 'ctl00_themes') when only
            // themes exists.
            string templContId = templates == null ? String.Empty : this.templates.ClientID;
            string themesOnSelect = String.Format("toolbox.SetTheme('{0}','{1}')", templContId, this.themes.ClientID);

            this.themes.Attributes.Add("onchange", themesOnSelect);
            if (templates != null)
            {
                this.templates.Attributes.Add("onchange", themesOnSelect);
            }

            HtmlGenericControl commands = new HtmlGenericControl("div");
            commands.Attributes.Add("class", "cmspgcmds");
            tbhdr.Controls.Add(commands);

            LinkButton toolBarOKButton = new LinkButton();
            toolBarOKButton.CausesValidation = false;
            // Button_Command handles "Done" by checking in the staged page and redirecting.
            toolBarOKButton.CommandName = "Done";
            toolBarOKButton.Attributes["onclick"] = "callAjaxFunc = false;";
            toolBarOKButton.Attributes.Add("class", "CmsButLeft ok");
            toolBarOKButton.Command += new CommandEventHandler(Button_Command);
            MonitorChanges.BypassModifiedMethod(toolBarOKButton);
            commands.Controls.Add(toolBarOKButton);

            HtmlGenericControl s1 = new HtmlGenericControl("strong");

            // The button reads Publish only for CMS pages when page workflow is off; in every
            // other case, templates included, it reads Save changes.
            if (this.DataMode == PageMode.CmsPage && this.Manager.AllowPageWorkflow == false)
            {
                s1.InnerText = Messages.Publish;
            }
            else
            {
                s1.InnerText = Messages.SaveChanges;
            }

            s1.Attributes.Add("class", "CmsButRight light");
            toolBarOKButton.Controls.Add(s1);

            // NavigateUrl is filled in OnPreRender once the staged page is known; the link opens
            // in a new window.
            this.preview = new HyperLink();
            this.preview.Attributes.Add("class", "CmsButLeft light");
            this.preview.Target = "_blank";
            commands.Controls.Add(this.preview);

            HtmlGenericControl s2 = new HtmlGenericControl("strong");
            s2.Attributes.Add("class", "CmsButRight light");

            s2.InnerText = Messages.PreviewChanges;
            this.preview.Controls.Add(s2);

            Label or = new Label();
            or.Attributes.Add("class", "cmsorlbl");
            or.Text = Messages.Or;
            commands.Controls.Add(or);

            //Cancel editing
            LinkButton cancelEdit = new LinkButton();
            cancelEdit.CausesValidation = false;
            // Button_Command handles "Cancel" by undoing the checkout before it redirects.
            cancelEdit.CommandName = "Cancel";
            cancelEdit.Attributes["onclick"] ="callAjaxFunc = false;";
            cancelEdit.Attributes.Add("class", "cmscclcmd");
            cancelEdit.Text = Messages.CancelEditing;
            cancelEdit.Command += new CommandEventHandler(Button_Command);
            MonitorChanges.BypassModifiedMethod(cancelEdit);
            commands.Controls.Add(cancelEdit);

            #region Edit Mode
            HtmlGenericControl skins = new HtmlGenericControl("div");
            skins.Attributes.Add("class", "modeselector");

            this.sknLabel = new Label();
            this.sknLabel.Text = Messages.EditMode;
            skins.Controls.Add(this.sknLabel);

            // Reads the edit mode stored globally under "pageEditorMode", falling back to the
            // configured PageEditorUIMode.
            EditPageUIMode mode = PersonalizationManager.DefaultInstance.GetGlobalValue<EditPageUIMode>("pageEditorMode",
              ConfigHelper.Handler.PageEditorUIMode);

            string defaultValue = mode.ToString();
            this.selectSkin = new DropDownList();
            this.selectSkin.ID = "selSkn";
            // One item per EditPageUIMode name, with the resource string of that name as text and
            // the name as value, so Enum.Parse in the change handler maps it back; the current
            // mode is marked selected.
            var arr = Enum.GetNames(typeof(EditPageUIMode));
            foreach (var item in arr)
            {
                ListItem li = new ListItem(Messages.ResourceManager.GetString(item), item);
                if (defaultValue == item)
                    li.Selected = true;
                this.selectSkin.Items.Add(li);
            }
            // A change posts back at once, so SelectSkin_SelectedIndexChanged can store the new
            // mode.
            selectSkin.AutoPostBack = true;
            selectSkin.SelectedIndexChanged += SelectSkin_SelectedIndexChanged;
            skins.Controls.Add(this.selectSkin);

            this.sknLabel.AssociatedControlID = this.selectSkin.ID;
            tbhdr.Controls.Add(skins);
            #endregion

            //Language versions
            
            if (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None && this.DataMode == PageMode.CmsPage)
            {
                // The list starts hidden; the StagedPage setter shows it only when other language
                // versions exist.
                this.languageVersions = new PageLanguageVersions();
                this.languageVersions.Visible = false;
                tbhdr.Controls.Add(this.languageVersions);
                // A change passes the list's client ID to toolbox.CopyLanguageVersion.
                this.languageVersions.List.Attributes.Add("onchange", String.Format("toolbox.CopyLanguageVersion('{0}')", this.languageVersions.List.ClientID));
            }
            
            //Commands HEADER ENDS

            //ControlBox HEADER BEGINS
            this.toolbox = new Toolbox();
            // Hands the toolbar's own ID to the toolbox.
            this.toolbox.ToolBarID = this.ID;
            this.toolbox.EnablePanelDrag = false;

            Controls.Add(this.toolbox);

            // Builds the dialog windows last, after the header and the toolbox.
            CreateControlWindow();
        }
        void SelectSkin_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Parses the selected name back into the enum and stores it under the same key that
            // CreateChildControls reads.
            EditPageUIMode mode = (EditPageUIMode)Enum.Parse(typeof(EditPageUIMode), ((ListControl)sender).SelectedValue);
            PersonalizationManager.DefaultInstance.SaveGlobalValue<EditPageUIMode>("pageEditorMode", mode);
        }

        private void CreateControlWindow()
        {
            // A ScriptManager is added only when the page has none, since a page can hold just
            // one.
            if (ScriptManager.GetCurrent(this.Page) == null)
            {
                ScriptManager scriptManager = new ScriptManager();
                scriptManager.EnablePartialRendering = true;
                this.Controls.Add(scriptManager);
            }

            // The manager reloads window content each time a window is shown and calls the client
            // function OnClientShow.
            this.winManager = new Telerik.Web.UI.RadWindowManager();
            this.winManager.EnableEmbeddedSkins = false;
            this.winManager.Skin = "Sitefinity";
            this.winManager.ID = "winManager";
            this.winManager.VisibleOnPageLoad = false;
            this.winManager.ReloadOnShow = true;
            this.winManager.OnClientShow = "OnClientShow";
            this.Controls.Add(this.winManager);

            // Modal properties dialog, 800 by 580 pixels, which can be closed or maximized.
            this.ctrlProps = new Telerik.Web.UI.RadWindow();
            this.ctrlProps.ID = "CtrlProps";
            this.ctrlProps.EnableEmbeddedSkins = false;
            this.ctrlProps.Skin = "Sitefinity";
            this.ctrlProps.Behaviors = WindowBehaviors.Close | WindowBehaviors.Maximize;
            this.ctrlProps.Modal = true;
            this.ctrlProps.Width = Unit.Pixel(800);
            this.ctrlProps.Height = Unit.Pixel(580);
            this.ctrlProps.ShowContentDuringLoad = true;
            this.ctrlProps.Title = "Loading...";
            this.winManager.Windows.Add(this.ctrlProps);

            // Modal upload dialog, 800 by 640 pixels; on close it calls OnCtrlUploaderClose, which
            // is registered below.
            this.uplCtrls = new RadWindow();
            this.uplCtrls.ID = "UplCtrls";
            this.uplCtrls.EnableEmbeddedSkins = false;
            this.uplCtrls.Skin = "Sitefinity";
            this.uplCtrls.Behaviors = WindowBehaviors.Close;
            this.uplCtrls.Modal = true;
            this.uplCtrls.Width = Unit.Pixel(800);
            this.uplCtrls.Height = Unit.Pixel(640);
            this.uplCtrls.ShowContentDuringLoad = true;
            this.uplCtrls.Title = Messages.UploadControlsTitle;
            this.uplCtrls.OnClientClose = "OnCtrlUploaderClose";
            this.winManager.Windows.Add(this.uplCtrls);

            // Registered under the key "winClose" so it is emitted only once per page; after an
            // upload it clears two client flags and refreshes the toolbox.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "winClose",
                "function OnCtrlUploaderClose(win){needToConfirm = false;callAjaxFunc=false;toolbox.Refresh();}", true);
        }

        private void Button_Command(object sender, CommandEventArgs e)
        {
            // The ID is read before check-in or undo so the redirect below can select the same
            // page or template.
            Guid id = this.StagedPage.ID;
            bool saveStatus = false;

            switch (e.CommandName)
            {
                case "Done":
                    this.stagedPage.CheckIn();
                    saveStatus = true;
                    break;
                // Preview returns before any redirect.
                case "Preview":
                    return;
                case "Cancel":
                    this.StagedPage.UndoCheckOut();
                    break;
            }

            // Template mode returns to templates.aspx with the template selected. Page mode first
            // honours a returntemplate query value, then a returnTemplates value in any request
            // collection, and otherwise returns to pages.aspx; for example, Done on page g yields
            // "pages.aspx?select=g&action=saved".
            String end;
            switch (this.DataMode)
            {
                case PageMode.PageTemplate:
                    end = Telerik.Cms.Web.UrlHelper.LowerAdminPath + "templates.aspx?select=" + id;

                    break;
                default:
                    if (!String.IsNullOrEmpty(this.Page.Request.QueryString["returntemplate"]))
                    {
                        end = Telerik.Cms.Web.UrlHelper.LowerAdminPath + "templates.aspx?select=" + this.Page.Request.QueryString["returntemplate"];
                    }
                    else if (!String.IsNullOrEmpty(this.Page.Request["returnTemplates"]))
                    {
                        end = Telerik.Cms.Web.UrlHelper.LowerAdminPath + "templates.aspx";
                    }
                    else
                    {
                        end = Telerik.Cms.Web.UrlHelper.LowerAdminPath + "pages.aspx?select=" + id;
                        if (saveStatus)
                        {
                            end += "&action=saved";
                        }
                    }
                    break;
            }
            // The target is language-resolved, and passing true ends the response after the
            // redirect.
            Page.Response.Redirect(Telerik.Cms.Web.UrlHelper.ResolveLanguageUrl(end), true);
        }

        protected void OnControlsCollectionChanged(EventArgs e)
        {
            // The null check skips the call when nothing is subscribed.
            if (ControlsCollectionChanged != null)
                ControlsCollectionChanged(this, e);
        }
    }
}
