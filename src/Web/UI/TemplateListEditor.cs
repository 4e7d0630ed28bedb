/*
 * Lists the project's page templates and routes user actions on them to a separately placed
 * TemplateEditor found through TemplateEditorID. OnInit loads the templates from CmsManager.
 * CreateChildControls then instantiates the layout into a LayoutContainer, looks up its buttons
 * and the TemplatesList by ID, wires their Command events and binds the list. Selecting, uploading
 * a master page, picking from the library and showing all templates each forward to the editor;
 * deleting removes the template and, when no remaining template uses it, its master page files.
 * OnPreRender enables duplicate and delete only while a template is selected and sets the confirm
 * text and the error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Telerik.Cms;
using Nolics.Engine.v4.Forms;
using System.Web.UI.HtmlControls;
using System.IO;
using Telerik.FileManager;
using Telerik.Localization;
using Telerik.Security;
using System.Web.UI;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// The TemplateListEditor class is a custom WebControl. It is used to view a list of templates in project
    /// </summary>
    public class TemplateListEditor : CompositeControl
    {
        /// <summary>
        /// Set from markup as an inner property; when null, CreateChildControls fills it from
        /// LayoutTemplatePath or the built-in layout.
        /// </summary>
        private ITemplate layoutTemplate;

        private LayoutContainer container;
        private CmsManager manager;

        private TemplatesList templatesList;
        /// <summary>
        /// Filled in OnInit and by Refresh, and bound to the list in CreateChildControls.
        /// </summary>
        private IList dataSource;

        private TemplateEditor templateEditor;

        private LinkButton deleteButton;
        private LinkButton duplicate;

        /// <summary>
        /// Kept only in a field, not in view state, so a value lasts for the current request only.
        /// </summary>
        private string errorMessage = null;

        private LinkButton allTemplates;

        #region Properties

        /// <summary>
        /// Contains the path to the LayoutTemplate control.
        /// </summary>
        public string LayoutTemplatePath
        {
            // Falls back to the built-in .ascx path when nothing is stored; CreateChildControls
            // still checks that the file exists before loading it.
            get
            {
                if (ViewState["LayoutTemplatePath"] != null)
                    return (string)ViewState["LayoutTemplatePath"];
                else
                    return "~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplatesListEditor.ascx";
            }
            set
            {
                ViewState["LayoutTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Contains the layout template of the templates list editor.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(PageProperties))]
        [DefaultValue((string)null)]
        [Browsable(false)]
        public System.Web.UI.ITemplate LayoutTemplate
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
        /// Contains the client id of the template editor control (TemplateEditor.cs). This editor is used when user
        /// click "duplicate", "add" , or "select a template" actions so that template editor could display the selected template
        /// info or create a tempalte that describes the master page.
        /// </summary>
        [WebSysDescription("PageEditorID")]
        [Category("Misc")]
        [Themeable(false)]
        [DefaultValue("")]
        public virtual string TemplateEditorID
        {
            // Empty when unset, and an empty value makes the TemplateEditor property throw.
            get
            {
                object obj = ViewState["TemplateEditorID"];
                return obj != null ? ((string)obj) : string.Empty;
            }
            set
            {
                ViewState["TemplateEditorID"] = value;
            }
        }

        /// <summary>
        /// Returns the selected page template guid
        /// </summary>
        public Guid SelectedTemplate
        {
            get
            {
                // Reads the list created in CreateChildControls, so it is usable only after child
                // controls exist; Guid.Empty means nothing is selected.
                return templatesList.SelectedTemplate;
            }
        }

        /// <summary>
        /// Contains the error message associated with the editor
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        #endregion

        private CmsManager Manager
        {
            get
            {
                // Created on first access; LoadTemplates in OnInit is that first access, so the
                // field is already set when the command handlers run, including
                // deleteButton_Command, which reads it directly.
                if (this.manager == null)
                    this.manager = new CmsManager();

                return this.manager;
            }
        }

        /// <summary>
        /// Since neither tag is written, attributes set on this control itself, such as CssClass,
        /// don't appear in the output.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            //Override the base method so that container's tag is not rendered
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            //Override the base method so that container's tag is not rendered
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Loaded here so dataSource is ready when CreateChildControls binds the list.
            LoadTemplates();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //Clear any info messages
            if (container != null)
            {
                // container is null until child controls are created, and in that case nothing is
                // cleared.
                container.ShowMessage(string.Empty, MessageMode.Info);
            }
        }

        private void LoadTemplates()
        {
            dataSource = Manager.GetTemplates();
        }

        private TemplateEditor TemplateEditor
        {
            get
            {
                // Looked up once and cached. It throws InvalidOperationException when the ID is
                // unset or matches no control, and the cast requires the found control to be a
                // TemplateEditor.
                if (templateEditor == null)
                {
                    if (TemplateEditorID.Length > 0)
                    {
                        templateEditor = (TemplateEditor)ControlHelper.FindControl(this, TemplateEditorID);

                        if (templateEditor == null)
                            throw new InvalidOperationException(string.Format(Messages.NoTemplateEditorFound, TemplateEditorID));
                    }
                    else
                        throw new InvalidOperationException(Messages.TemplateEditorNotSet);
                }
                return templateEditor;
            }
        }

        /// <summary>
        /// Reloads from CmsManager and rebinds the existing list; child controls must already
        /// exist, since templatesList is used directly.
        /// </summary>
        public void Refresh()
        {
            LoadTemplates();
            templatesList.DataSource = dataSource;
            templatesList.DataBind();
        }

        public void Refresh(IPageTemplate selTemplate)
        {
            // The selection is set before the rebind so the rebound list shows it; selTemplate
            // must not be null.
            templatesList.SelectedTemplate = selTemplate.ID;
            Refresh();
        }

        public void SelectTemplate(Guid templateId)
        {
            // EnsureChildControls makes templatesList exist before it is touched, so outside
            // callers can use this early in the page cycle.
            EnsureChildControls();
            templatesList.SelectedTemplate = templateId;
            TemplateEditor.Select(templateId);
        }

        protected override void CreateChildControls()
        {
            // Clearing first lets a repeated call rebuild the layout instead of adding a second
            // copy.
            Controls.Clear();

            //Create the container
            container = new LayoutContainer(this);

            //Loading from ViewState
            if (layoutTemplate == null && this.Page != null)
            {
                string viewState = this.LayoutTemplatePath;

                // A path that is empty or points to a missing file falls back to
                // DefaultLayoutTemplate rather than failing.
                if (!string.IsNullOrEmpty(viewState) && File.Exists(this.Page.MapPath(viewState)))
                    layoutTemplate = this.Page.LoadTemplate(viewState);
                else
                    layoutTemplate = new DefaultLayoutTemplate(this);
            }

            layoutTemplate.InstantiateIn(container);
            Controls.Add(container);

            //Button that duplicates the selected page template
            duplicate = (LinkButton)container.DuplicateButton;
            // The duplicate, delete and upload buttons are used without a null check, so every
            // layout must supply them; duplicateButton and deleteButton must also be LinkButtons
            // for the casts.
            duplicate.Command += new CommandEventHandler(this.duplicateButton_Command);

            deleteButton = (LinkButton)container.DeleteButton;
            deleteButton.Command += new CommandEventHandler(deleteButton_Command);

            //The list containing the page templates
            templatesList = container.Templates;
            // Binding happens on every build, postbacks included, using the list loaded in OnInit;
            // the Command handler is attached before DataBind.
            templatesList.DataSource = dataSource;
            templatesList.Command += new CommandEventHandler(templatesList_Command);
            templatesList.DataBind();

            //Button that allows the user to upload a .master file
            container.UploadMasterButton.Command += new CommandEventHandler(uploadMasterPage_Command);

            //Button that allows users to select a templatesList from the default templatesList library
            if (container.TemplatesLibrary != null)
            {
                container.TemplatesLibrary.Command += new CommandEventHandler(pickFromLibrary_Command);
            }

            // Like the library button, this one is optional, and layouts without it skip the
            // wiring.
            allTemplates = (LinkButton)container.AllTemplatesButton;
            if (allTemplates != null)
                allTemplates.Command += new CommandEventHandler(allTemplates_Command);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // ShowTextBox is tested so both buttons stay disabled while the list shows its text
            // box. For example, if 3 pages use the selected template, Messages.PagesUsesTemplate
            // is formatted with 3 and shown in a browser confirm; cancelling returns false and
            // stops the postback.
            if ((this.SelectedTemplate != Guid.Empty) && !templatesList.ShowTextBox)
            {
                deleteButton.OnClientClick = "return confirm('" + string.Format(Messages.PagesUsesTemplate, Manager.GetTemplate(SelectedTemplate).Pages.Count) + "');";
                duplicate.Enabled = true;
                deleteButton.Enabled = true;
            }
            else
            {
                duplicate.Enabled = false;
                this.deleteButton.Enabled = false;
                this.deleteButton.OnClientClick = string.Empty;
            }

            //Show templatesList error message
            container.SetErrorMessage(!string.IsNullOrEmpty(ErrorMessage) ? ErrorMessage : templatesList.ErrorMessage);

            // This is the only place in OnPreRender that touches TemplateEditor, so without an
            // allTemplates button the editor is not looked up here.
            if (allTemplates == null)
                return;
            // The button gets the "sel" class only when the editor is in Root mode and no template
            // is selected.
            if (this.TemplateEditor.Mode == PageEditorMode.Root && SelectedTemplate == Guid.Empty)
                allTemplates.CssClass = "sel"; //selected 
            else
                allTemplates.CssClass = "";
        }

        private void templatesList_Command(object sender, CommandEventArgs e)
        {
            // The list reports failures as a command named "Exception" whose argument is the
            // message text; any other command is treated as a selection change.
            if (e.CommandName == "Exception")
            {
                container.ShowMessage((string)e.CommandArgument, MessageMode.Error);
            }
            else
            {
                this.TemplateEditor.Select(this.SelectedTemplate);
            }
        }

        private void uploadMasterPage_Command(object sender, CommandEventArgs e)
        {
            TemplateEditor.LoadUploadControls();
            // Clearing the selection makes OnPreRender disable duplicate and delete while the
            // upload controls are shown.
            templatesList.SelectedTemplate = Guid.Empty;
        }

        private void deleteButton_Command(object sender, CommandEventArgs e)
        {
            if (this.SelectedTemplate != Guid.Empty)
            {
                // The template and the full list are both read before deletion, so the index
                // search below sees the template being deleted.
                IPageTemplate template = manager.GetTemplate(SelectedTemplate);
                IList templates = manager.GetTemplates();

                if (template == null)
                    return;

                Guid newSelectedTemplate;
                int selectedTemplateIndex = -1;
                int i;
                for (i = 0; i < templates.Count; i++)
                {
                    if (((IPageTemplate)templates[i]).ID == SelectedTemplate)
                    {
                        selectedTemplateIndex = i;
                        break;
                    }
                }

                // Picks the next template, or the previous one when the deleted one is last. With
                // A, B, C: deleting A selects B, deleting B selects C, deleting C selects B. If
                // the ID is not found, the index goes from -1 to 0 and the first template is
                // chosen.
                if (templates.Count == 1)
                    newSelectedTemplate = Guid.Empty;
                else
                {
                    if (selectedTemplateIndex == templates.Count - 1)
                        selectedTemplateIndex--;
                    else
                        selectedTemplateIndex++;

                    newSelectedTemplate = ((IPageTemplate)templates[selectedTemplateIndex]).ID;
                }

                // Captured before deletion for the usage count and the file removal below.
                string masterPage = template.MasterPage;

                Manager.DeleteTemplate(template);

                int tempNumber = 0;

                // Counts the templates left after deletion that point at the same master page
                // file; the files are removed only when that count is zero.
                if (!string.IsNullOrEmpty(masterPage))
                {
                    templates = Manager.GetTemplates();

                    foreach (IPageTemplate currentTemplate in templates)
                    {
                        if (currentTemplate.MasterPage == masterPage)
                            tempNumber++;
                    }
                }

                if (tempNumber == 0)
                {
                    FileManager.FileManager fileDeleter = new FileManager.FileManager();
                    // Both the master page and its code-behind under ~/App_Master are removed, for
                    // example "Site.master" and "Site.master.cs".
                    fileDeleter.DeleteFile(new FileInfo(HttpContext.Current.Server.MapPath("~/App_Master/" + masterPage)));
                    fileDeleter.DeleteFile(new FileInfo(HttpContext.Current.Server.MapPath("~/App_Master/" + masterPage + ".cs")));
                }

                // Refresh rebinds first so the neighbour chosen above is in the list when it is
                // selected; SelectTemplate also passes it to the editor.
                Refresh();
                this.SelectTemplate(newSelectedTemplate);
                this.container.ShowMessage(Messages.TemplateDeleted_Message, MessageMode.Info);
            }
        }

        private void duplicateButton_Command(object sender, CommandEventArgs e)
        {
            // The buttons are disabled right away, but OnPreRender sets them again from
            // SelectedTemplate and ShowTextBox, and those decide the final state.
            templatesList.AddTemplate();

            //Set the button disabled
            deleteButton.Enabled = false;
            duplicate.Enabled = false;
        }

        private void allTemplates_Command(object sender, CommandEventArgs e)
        {
            // Passes Guid.Empty to both the list and the editor; in Root mode OnPreRender then
            // marks this button with "sel".
            SelectTemplate(Guid.Empty);
        }

        private void pickFromLibrary_Command(object sender, CommandEventArgs e)
        {
            TemplateEditor.LoadTemplatesLibrary();
            // Clearing the selection disables duplicate and delete while the library is shown.
            templatesList.SelectedTemplate = Guid.Empty;
        }

        /// <summary>
        /// This layout is used when there is no LayoutTemplate and no .ascx. It contains no
        /// "allTemplates" ID, which the container looks up.
        /// </summary>
        private class DefaultLayoutTemplate : ITemplate
        {
            private TemplateListEditor parent;

            public DefaultLayoutTemplate(TemplateListEditor parent)
            {
                this.parent = parent;
            }
            #region ITemplate Members

            /// <summary>
            /// The IDs given here (messageP, duplicateButton, deleteButton, tmpList, uploadMaster,
            /// templatesLibrary) are the ones LayoutContainer looks up, so the two must stay in
            /// step.
            /// </summary>
            public void InstantiateIn(System.Web.UI.Control container)
            {
                HtmlGenericControl messageP = new HtmlGenericControl("p");
                messageP.ID = "messageP";
                messageP.Attributes.Add("class", "messageP");
                container.Controls.Add(messageP);

                HtmlGenericControl instructLeft = new HtmlGenericControl("p");
                instructLeft.Attributes.Add("class", "instructLeft");
                instructLeft.InnerText = Messages.SelectTemplateInstructuion;
                container.Controls.Add(instructLeft);

                HtmlGenericControl pageTemplates = new HtmlGenericControl("div");
                pageTemplates.Attributes.Add("class", "templatesTools");
                container.Controls.Add(pageTemplates);

                HtmlGenericControl ul = new HtmlGenericControl("ul");
                pageTemplates.Controls.Add(ul);

                HtmlGenericControl liDuplicate = new HtmlGenericControl("li");
                liDuplicate.Attributes.Add("class", "duplicate");
                ul.Controls.Add(liDuplicate);

                LinkButton duplicateBut = new LinkButton();
                duplicateBut.ID = "duplicateButton";
                duplicateBut.ToolTip = Messages.DuplicateTooltip;
                duplicateBut.Text = Messages.Duplicate;
                liDuplicate.Controls.Add(duplicateBut);


                HtmlGenericControl li2 = new HtmlGenericControl("li");
                li2.Attributes.Add("class", "tempDelete");
                ul.Controls.Add(li2);

                LinkButton deleteBut = new LinkButton();
                deleteBut.ID = "deleteButton";
                deleteBut.ToolTip = Messages.DeleteTemplateTooltip;
                deleteBut.Text = Messages.DeleteTemplate;
                li2.Controls.Add(deleteBut);


                HtmlGenericControl h2 = new HtmlGenericControl("h2");
                h2.InnerText = Messages.TemplatesForProject;
                container.Controls.Add(h2);

                TemplatesList templatesList = new TemplatesList();
                templatesList.ID = "tmpList";
                container.Controls.Add(templatesList);

                HtmlGenericControl h22 = new HtmlGenericControl("h2");
                h22.InnerText = Messages.AddTemplate;
                container.Controls.Add(h22);

                HtmlGenericControl ulAddTemplate = new HtmlGenericControl("ul");
                ulAddTemplate.Attributes.Add("class", "addTemp");
                container.Controls.Add(ulAddTemplate);

                HtmlGenericControl liAddMaster = new HtmlGenericControl("li");
                liAddMaster.Attributes.Add("class", "uplMaster");
                ulAddTemplate.Controls.Add(liAddMaster);

                LinkButton uploadMasterButton = new LinkButton();
                uploadMasterButton.ID = "uploadMaster";
                liAddMaster.Controls.Add(uploadMasterButton);

                HtmlGenericControl strong = new HtmlGenericControl("strong");
                strong.InnerText = Messages.UploadMasterPage;
                uploadMasterButton.Controls.Add(strong);

                // The upload button's content is a strong heading followed by literal text, both
                // inside the LinkButton.
                uploadMasterButton.Controls.Add(new LiteralControl(Messages.GenerateTemplate));

                HtmlGenericControl liLive = new HtmlGenericControl("li");
                ulAddTemplate.Controls.Add(liLive);

                liLive.Controls.Add(new LiteralControl(Messages.Or + " "));

                LinkButton btn = new LinkButton();
                btn.ID = "templatesLibrary";
                btn.Text = Messages.PickFromLibrary;
                liLive.Controls.Add(btn);
            }

            #endregion
        }

        /// <summary>
        /// Wraps the instantiated layout and finds its controls by ID on first access, caching each
        /// result; the lookups are meaningful only after the layout has been instantiated into it.
        /// </summary>
        class LayoutContainer : GenericContainer<TemplateListEditor>
        {
            private IButtonControl duplicateButton;
            private IButtonControl deleteButton;
            private IButtonControl uploadMaster;
            private IButtonControl allTemplates;

            private TemplatesList templates;
            private IButtonControl templatesLibrary;

            public LayoutContainer(TemplateListEditor owner)
                : base(owner)
            {
            }


            public IButtonControl DuplicateButton
            {
                get
                {
                    // A null result is not cached, so a missing control is searched for again on
                    // each access.
                    return duplicateButton ?? (duplicateButton = (IButtonControl)base.FindControl(typeof(IButtonControl), "duplicateButton", true));
                }
            }

            public IButtonControl DeleteButton
            {
                get
                {
                    return deleteButton ?? (deleteButton =(IButtonControl)base.FindControl(typeof(IButtonControl), "deleteButton", true));
                }
            }

            public IButtonControl UploadMasterButton
            {
                get
                {
                    return uploadMaster ?? (uploadMaster = (IButtonControl)base.FindControl(typeof(IButtonControl), "uploadMaster", true));
                }
            }

            public IButtonControl TemplatesLibrary
            {
                get
                {
                    return templatesLibrary ?? (templatesLibrary = (IButtonControl)base.FindControl(typeof(IButtonControl), "templatesLibrary", true));
                }
            }

            public IButtonControl AllTemplatesButton
            {
                get
                {
                    return allTemplates ?? (allTemplates =(IButtonControl)base.FindControl(typeof(IButtonControl), "allTemplates", true));
                }
            }

            public TemplatesList Templates
            {
                get
                {
                    if (templates == null)
                        templates = this.FindRequiredControl<TemplatesList>("tmpList");
                    return templates;
                }
            }

            /// <summary>
            /// messageP is optional. When it is present, a non-empty message is shown and given
            /// focus, and an empty or null one hides it.
            /// </summary>
            public void SetErrorMessage(string message)
            {
                HtmlGenericControl messageP = this.FindOptionalControl<HtmlGenericControl>("messageP");

                if (messageP != null)
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        messageP.InnerText = message;
                        messageP.Visible = true;
                        messageP.Focus();
                    }
                    else
                    {
                        messageP.Visible = false;
                    }
                }
            }
        }

    }
}
