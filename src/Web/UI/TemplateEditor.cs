/*
 * Extends PageEditorBase to edit page templates. Viewing and modifying both require the
 * EditTemplates global right. It adds two views of its own: an upload form and a library of
 * .master files. InternalMode, saved in control state next to the base state, decides which view
 * CreateDefaultViewControls builds, and changing it marks the children for recreation. Picking a
 * library file creates and saves a new template under a unique "Copy(n) of" name. It then
 * refreshes the separate TemplateListEditor located through TemplateListEditorID and shows a link
 * to edit the result.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using Telerik.Cms.Security;
using Telerik.Cms.Web;
using Telerik.Cms.Resources;
using Telerik.Personalization;
using System.IO;
using System.Text.RegularExpressions;

using Telerik.Cms.Configuration;
using Telerik.Web.UI;

namespace Telerik.Cms.Web.UI
{
	public class TemplateEditor : PageEditorBase 
	{
        private string title;

        private ViewMode internalMode = ViewMode.None;

        private TemplatePages templatePages;

        private TemplatesGrid templatesGrid;
        private HtmlGenericControl titleH1;

        private TemplateListEditor templatesList;

        private HtmlGenericControl messageP;
        private HyperLink editIt;

        private string succeed;
               
        #region Grid``
        protected override HyperLink CreateRootLink()
        {
            return new HyperLink()
            {
                CssClass = "rootURL",
                NavigateUrl = UrlHelper.LowerAdminPath + "templates.aspx",
                Text = Messages.GoToAllTemplates
            };
        }

        /// <summary>
        /// Keeps the base view tab but points its viewer at the template viewer layout from
        /// configuration.
        /// </summary>
        protected override RadTab CreateViewTab(RadTabStrip tabStrip)
        {
            RadTab viewTab = base.CreateViewTab(tabStrip);
            this.pageViewer.ViewTemplatePath = ConfigHelper.Handler.TemplateViewerTemplate;
            return viewTab;
        }

        /// <summary>
        /// Check view permissions
        /// </summary>
        protected override bool CheckViewPermission(IPage page)
        {
            return CheckPermission();
        }

        /// <summary>
        /// Check new permissions
        /// </summary>
        protected override bool CheckModifyPermission(IPage page)
        {
            return CheckPermission();
        }

        /// <summary>
        /// View and modify share this single check; the page argument is ignored, so the right is
        /// global rather than per template.
        /// </summary>
        private bool CheckPermission()
        {
            GlobalPermission permission = new GlobalPermission(GlobalRights.EditTemplates);
            return (permission.CheckDemand());
        }
        #endregion
        #region Title

        /// <summary>
        /// With a page, the heading shows its name and the page list binds to the pages of that
        /// template; the cast requires an IPageTemplate. Without a page, titleText is written as
        /// markup through InnerHtml.
        /// </summary>
        protected override void SetTitle(IPage page, string titleText)
        {
            if (page != null)
            {
                titleH1.InnerText = page.Name;
                templatePages.DataSource = ((IPageTemplate)page).Pages;
                templatePages.DataBind();
            }
            else
            {
                titleH1.InnerHtml = titleText;
            }
        }

        /// <summary>
        /// Override and instantiate custom form title controls
        /// </summary>
        /// <param name="container">Form template container</param>
        protected override void InstantiateTitleControls(Control container)
        {
            // Assigns titlePanel, titleH1 and templatePages, which SetTitle later fills; SetTitle
            // needs these controls to exist first.
            titlePanel = new HtmlGenericControl("div");
            titlePanel.Attributes.Add("class", "ControlPanelTitle");
            container.Controls.Add(titlePanel);

            titleH1 = new HtmlGenericControl("h1");
            titlePanel.Controls.Add(titleH1);

            templatePages = new TemplatePages();
            titlePanel.Controls.Add(templatePages);
        }
        #endregion
        #region Mode
        /// <summary>
        /// Called when mode changed - when select root page
        /// </summary>
        protected override void OnModeChanged(ChangeModeEventArgs args)
        {
            // Any base mode change drops back to the standard view before the base handles it.
            this.InternalMode = ViewMode.None;
            base.OnModeChanged(args);
        }
        /// <summary>
        /// Instantiate template grid control
        /// </summary>
        protected override Control CreateRootGrid(Control container)
        {
            // The grid starts hidden, and its Delete event refreshes the template list so it stays
            // in step.
            templatesGrid = new TemplatesGrid(this);
            templatesGrid.Visible = false;
            templatesGrid.Delete += new EventHandler(templatesGrid_Delete);
            container.Controls.Add(templatesGrid);
            return templatesGrid;
        }

        private void templatesGrid_Delete(object sender, EventArgs e)
        {
            TemplatesList.Refresh();
        }
        protected override void OnRootSelected(PageSelectedEventArgs args)
        {
            base.OnRootSelected(args);
            // Passing null makes SetTitle write the "all templates" caption instead of a page
            // name.
            this.SetTitle(null, Messages.AllTemplates);
            ((TemplatesGrid)rootGrid).Refresh();
        }
        #endregion
        #region Properties

        protected override RadTab CreatePropertiesTab(RadTabStrip tabStrip)
        {
            RadTab propertiesTab = base.CreatePropertiesTab(tabStrip);
            this.pageProps.EditTemplatePath = ConfigHelper.Handler.TemplatePropertiesTemplate;

            return propertiesTab;
        }
        #endregion
        #region Refresh

        public override void Refresh()
        {
            base.Refresh();
            // TemplatesList throws if the list editor cannot be resolved, so every refresh
            // requires TemplateListEditorID to be set.
            this.TemplatesList.Refresh();
        }
        #endregion
        #region Properties

        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Stored in ViewState and returns an empty string when unset, which TemplatesList reports
        /// as an error.
        /// </summary>
        public string TemplateListEditorID
        {
            get
            {
                object obj = this.ViewState["TemplateListEditorID"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["TemplateListEditorID"] = value;
            }
        }

        private ViewMode InternalMode
        {
            get
            {
                return this.internalMode;
            }
            set
            {
                // Acts only on a real change. Entering Upload or Gallery resets the base mode to
                // None, and clearing ChildControlsCreated makes the next EnsureChildControls
                // rebuild the view for the new mode.
                if (this.internalMode != value)
                {
                    this.internalMode = value;
                    if (this.internalMode != ViewMode.None)
                    {
                        this.modeImpl = PageEditorMode.None;
                    }
                    this.ReleaseControlState(this);
                    this.ChildControlsCreated = false;
                }
            }
        }

        [Browsable(false)]
        public IPageTemplate PageTemplate
        {
            get
            {
                return (IPageTemplate)this.GetSourcePage();
            }
        }

        /// <summary>
        /// Messages are shown only through the templates grid; before CreateRootGrid has run they
        /// are discarded.
        /// </summary>
        protected override void ShowMessage(string message, MessageMode msgMode)
        {
            if (this.templatesGrid != null)
            {
                this.templatesGrid.ShowMessage(message, msgMode);
            }
        }

        public TemplateListEditor TemplatesList
        {
            get
            {
                // Resolved once and cached. It throws InvalidOperationException when the ID is
                // empty or no TemplateListEditor with that ID is found.
                if (this.templatesList == null)
                {
                    if (TemplateListEditorID.Length > 0)
                    {
                        templatesList = (TemplateListEditor)ControlHelper.FindControl(this, this.TemplateListEditorID);
                        if (templatesList == null)
                        {
                            throw new InvalidOperationException(string.Format(Messages.NoTemplateListEditorFound, TemplateListEditorID));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(Messages.TemplateListEditorNotSet);
                    }
                }
                return this.templatesList;
            }
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Unlike the other controls, Page is used without a null check, so this control must
            // be hosted in a page.
            Page.RegisterRequiresControlState(this);
        }

        protected override object SaveControlState()
        {
            // The base state comes first and the mode second; LoadControlState unpacks them in
            // that order.
            return new object[] { base.SaveControlState(), internalMode };
        }

        protected override void LoadControlState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadControlState(state[0]);
            this.internalMode = (ViewMode)state[1];
        }


        protected override void CreateDefaultViewControls()
        {
            // Upload and Gallery replace the base view entirely; None keeps the base behaviour.
            switch (internalMode)
            {
                case ViewMode.Upload:
                    CreateTemplateUploaderView();
                    break;
                case ViewMode.Gallery:
                    CreateTemplateLibraryView();
                    break;
                default:
                    base.CreateDefaultViewControls();
                    break;
            }
        }

        protected override void OnPreRenderCurrentState()
        {
            // Base pre-render runs only in the standard view, and at the root level the tab strip
            // is hidden.
            if (this.internalMode == ViewMode.None)
            {
                base.OnPreRenderCurrentState();
                if (this.Mode == PageEditorMode.Root)
                {
                    this.tabStrip.Visible = false;
                }
            }
        }        

        protected override string GetRollbackMessage()
        {
            return Messages.TemplateRollbackMessage;
        }

        private void CreateTemplateLibraryView()
        {
            this.title = string.Empty;

            // Collects the full paths of the .master files directly inside the library folder;
            // subfolders are not searched.
            string[] templateFiles = Directory.GetFiles(Page.Server.MapPath("~/App_Master/Library"), "*.master", SearchOption.TopDirectoryOnly);
            
            ITemplate libraryControl = Page.LoadTemplate("~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplateLibrary.ascx");
            libraryControl.InstantiateIn(this);

            // The FAQ block follows the global "showFaq" personalization value and defaults to
            // visible.
            HtmlGenericControl faqButton = ControlHelper.GetChildControl<HtmlGenericControl>(this, "divFaq");
            if (faqButton != null)
            {
                faqButton.Visible = PersonalizationManager.DefaultInstance.GetGlobalValue("showFaq", true);
            }

            TemplateLibrary library = ControlHelper.GetChildControl<TemplateLibrary>(this, "templateLibrary");
            library.TemplateUrl = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplateLibraryItem.ascx";

            // These are kept for templateLibrary_SelectCommand, which shows the result message and
            // the edit link.
            this.messageP = ControlHelper.GetChildControl<HtmlGenericControl>(this, "messageP");
            this.editIt = ControlHelper.GetChildControl<HyperLink>(this, "editHyperLink");

            // The Select handler is attached before DataBind, so the library's items are created
            // with the handler already in place.
            library.Select += new CommandEventHandler(templateLibrary_SelectCommand);

            library.DataSource = templateFiles;
            library.DataBind();
        }

        private void templateLibrary_SelectCommand(object sender, CommandEventArgs e)
        {
            string libraryPath = Page.Server.MapPath("~/App_Master/Library");
            // The command argument is joined to the library path. IsInLibraryFolder then requires
            // the resolved file to sit directly in that folder; otherwise the handler does
            // nothing.
            FileInfo fileInfo = new FileInfo(libraryPath + Path.DirectorySeparatorChar + (string) e.CommandArgument);
            if (!IsInLibraryFolder(fileInfo, libraryPath))
            {
                return;
            }

            bool prevRoleMasterExists = false;
            // Looks for a .master with the same name in the library's parent folder; the result
            // decides whether ClearContentHolders runs below.
            foreach (FileInfo file in fileInfo.Directory.Parent.GetFiles("*.master", SearchOption.TopDirectoryOnly))
            {
                if (file.Name == fileInfo.Name)
                {
                    prevRoleMasterExists = true;
                }
            }

            IPageTemplate pageTemplate = Manager.CreateTemplate("new");
            pageTemplate.MasterPage = fileInfo.Name;

            AspxParser parser = new AspxParser(fileInfo);
            parser.ParseMaster(pageTemplate, Page, "~/App_Master/Library/" + fileInfo.Name);

            if (!prevRoleMasterExists)
            {
                parser.ClearContentHolders(this.MapPathSecure("~/App_Master/") + fileInfo.Name);
            }
           
            IList templates = Manager.GetTemplates();
            int copyCount = 0;

            // copyCount becomes -1 when a template already has the plain base name and no copy
            // number has been seen yet, or becomes the highest n among names containing "Copy(n)
            // of " and ending with the base name.
            foreach (IPageTemplate template in templates) 
            {
                if (template.Name == fileInfo.Name.Remove(fileInfo.Name.IndexOf(".master")) && copyCount == 0)
                {
                    copyCount = -1;
                }

                Regex re = new Regex("Copy\\((\\d+)\\)\\s+of\\s+");
                Match match = re.Match(template.Name);
                if (match.Success && template.Name.EndsWith(fileInfo.Name.Remove(fileInfo.Name.IndexOf(".master"))) 
                    && copyCount < int.Parse(match.Groups[1].Value))
                {
                    copyCount = int.Parse(match.Groups[1].Value);
                }
            }

            // After the increment, 0 means the base exists with no copies, so the name is "Copy(1)
            // of base". 1 means nothing exists, so the plain base name is used. Otherwise the name
            // is one past the highest copy: base plus "Copy(2) of base" gives 3, so "Copy(3) of
            // base". Each branch requires the file name to contain ".master".
            copyCount++;
            if (copyCount == 0)
            {
                pageTemplate.Name = "Copy(" + 1 + ") of " + fileInfo.Name.Remove(fileInfo.Name.IndexOf(".master"));
            }
            else if (copyCount == 1)
            {
                pageTemplate.Name = fileInfo.Name.Remove(fileInfo.Name.IndexOf(".master"));
            }
            else
            {
                pageTemplate.Name = "Copy(" + copyCount + ") of " + fileInfo.Name.Remove(fileInfo.Name.IndexOf(".master"));
            }
            
            Manager.SaveTemplate(pageTemplate);

            TemplatesList.Refresh();

            this.messageP.InnerText = String.Format(Messages.SuccessfulyAddedTemplate, pageTemplate.Name);
            this.messageP.Visible = true;
            // The edit link points at the application root plus the template name, the template
            // extension and the edit query string.
            editIt.Attributes.Add("href", Page.ResolveUrl("~/") + pageTemplate.Name + UrlHelper.TemplateExtension + "?cmspagemode=edit");
            this.editIt.Visible = true;                       

        }

        private static bool IsInLibraryFolder(FileInfo fileInfo, string libraryPath)
        {
            // Both directories are trimmed of trailing separators and compared ignoring case.
            // FileInfo already resolves ".." segments, so "..\x.master" names the parent directory
            // and fails the match.
            string libraryFullPath = Path.GetFullPath(libraryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fileDirectory = fileInfo.DirectoryName;
            if (fileDirectory == null || fileInfo.Name.Length == 0)
            {
                return false;
            }
            fileDirectory = fileDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(fileDirectory, libraryFullPath, StringComparison.OrdinalIgnoreCase);
        }


        private void CreateTemplateUploaderView()
        {
            this.title = Messages.UploadMasterPageTitle;
            // Clears everything before adding the uploader, so only the upload form remains in
            // this view.
            this.Controls.Clear();
            TemplateUpload uploader = new TemplateUpload();
            // succeed is an ordinary field, so the success text reaches only an uploader rebuilt
            // in the same request, as templateUploader_Upload does.
            uploader.SucceedMessage = succeed;            
            uploader.Cancel += new CommandEventHandler(templateUploader_Cancel);
            uploader.Upload += new CommandEventHandler(templateUploader_Upload);
            this.Controls.Add(uploader);
        }

        private void templateUploader_Upload(object sender, CommandEventArgs e)
        {
            TemplatesList.Refresh();

            this.succeed = Messages.SuccessfulUpload;            
            CreateTemplateUploaderView();
        }

        private void templateUploader_Cancel(object sender, CommandEventArgs e)
        {
            // Cancelling leaves the upload view through LoadTemplatePreview rather than rebuilding
            // the uploader.
            LoadTemplatePreview();
        }

        #region Methods

        private enum ViewMode
        {
            None,
            Gallery,
            Upload
        }

        internal void LoadUploadControls()
        {
            this.InternalMode = ViewMode.Upload;
        }

        internal void LoadTemplatePreview()
        {
            // Switches back to the standard view first, then refreshes the editor and the list,
            // and finally selects the current page in the list.
            this.InternalMode = ViewMode.None;
            this.Refresh();
            this.TemplatesList.SelectTemplate(SelectedPageId);
        }

        internal void LoadTemplatesLibrary()
        {
            this.InternalMode = ViewMode.Gallery;
        }

        #endregion

    }
}
