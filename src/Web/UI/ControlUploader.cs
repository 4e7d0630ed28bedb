/*
 * Adds custom web controls to the CMS toolbox from an upload form, in one of two ways. A user
 * control (.ascx) is stored under a configurable folder, and an assembly is copied into the site's
 * bin folder. CreateChildControls lays out two fieldsets chosen by radio buttons, and either
 * Upload button raises btnUpload_Command, which picks the branch from the radio state, not from
 * the button pressed. Each branch checks its input, saves the files through FileManager, adds
 * ToolboxControlElement entries through the nested Toolbox class and writes them back to
 * web.config. Validation text and exception messages go into the message field, which OnPreRender
 * shows in the error paragraph.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;
using Telerik.FileManager;
using Telerik.Web.UI;
using SectionHandler = Telerik.Cms.Configuration.SectionHandler;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:ControlUploader runat=server></{0}:ControlUploader>")]
    public class ControlUploader : CompositeControl
    {
        #region Fields

        /// <summary>
        /// Both radio buttons share one group name, with the .ascx option checked at first;
        /// btnUpload_Command reads only rbUploadAscx.Checked to choose the upload branch.
        /// </summary>
        private RadioButton rbUploadAscx;
        private RadioButton rbUploadDLL;
        private TextBox controlName;
        private TextBox categoryName;
        private TextBox description;

        /// <summary>
        /// uploadASCX takes up to two files with .ascx, .cs or .vb extensions, but only its first
        /// uploaded file is checked and used for the toolbox URL; uploadDLL takes a single .dll.
        /// </summary>
        private RadUpload uploadASCX;
        private RadUpload uploadDLL;
        private PlaceHolder commands;
        private ITemplate helpInfoTemplate;

        private HtmlGenericControl messageControl;
        /// <summary>
        /// message is a plain field, not view state, so it starts null on every request and holds
        /// only what the current Upload command set.
        /// </summary>
        private string message;
        /// <summary>
        /// Fallback folder for .ascx uploads, used when AscxControlsTargetFolder has stored nothing
        /// in view state.
        /// </summary>
        private string ascxControlsTargetFolder = "~/UserControls/";

        #endregion

        #region Properties

        /// <summary>
        /// Optional markup, instantiated into a div with class "info" after the upload fieldsets;
        /// when null, no such div is added.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), DefaultValue(null),
        Browsable(false), TemplateContainer(typeof(RepeaterItem))]
        public virtual ITemplate HelpInfoTemplate
        {
            get { return this.helpInfoTemplate; }
            set { this.helpInfoTemplate = value; }
        }

        /// <summary>
        /// A value set here is kept in view state and overrides the field default;
        /// UploadControlFromASCX adds a trailing slash when missing, so "~/Widgets" and
        /// "~/Widgets/" name the same folder.
        /// </summary>
        [Bindable(true)]
        [Localizable(true)]
        [Category("Behavior")]
        [DefaultValue("~/CustomControls/")]
        public string AscxControlsTargetFolder
        {
            get
            {
                if (this.ViewState["AscxControlsTargetFolder"] != null)
                    return (string)this.ViewState["AscxControlsTargetFolder"];
                return ascxControlsTargetFolder;
            }
            set { this.ViewState["AscxControlsTargetFolder"] = value; }
        }

        protected override System.Web.UI.HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The class attribute falls back to "ControlUploader" when CssClass is empty; the base
        /// implementation is not called, so this override adds only that attribute to the outer
        /// div.
        /// </summary>
        protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(this.CssClass) ? "ControlUploader" : this.CssClass);
        }

        protected override void CreateChildControls()
        {
            // Clearing first lets the tree be rebuilt from scratch if the method runs again; every
            // child field below is reassigned.
            this.Controls.Clear();

            HtmlGenericControl commandsContainer = new HtmlGenericControl("div");
            commandsContainer.Attributes.Add("class", "cmsUplCtrls");
            this.Controls.Add(commandsContainer);

            // The error paragraph starts hidden; OnPreRender shows it only when message is
            // non-empty.
            this.messageControl = new HtmlGenericControl("p");
            this.messageControl.Attributes.Add("class", "Error");
            this.messageControl.Visible = false;
            commandsContainer.Controls.Add(this.messageControl);

            HtmlGenericControl cont = new HtmlGenericControl("div");
            commandsContainer.Controls.Add(cont);

            // radioGroup ties the two radio buttons together; validationGroup is shared only by
            // the control name box and the .ascx Upload button.
            string radioGroup = "controlType";
            string validationGroup = "ascxControl";

            this.rbUploadAscx = new RadioButton();
            this.rbUploadAscx.ID = "rbUploadAscx";
            this.rbUploadAscx.Checked = true;
            this.rbUploadAscx.GroupName = radioGroup;
            this.rbUploadAscx.Text = "Upload a control as .ASCX file";
            cont.Controls.Add(this.rbUploadAscx);

            HtmlGenericControl uploadAscxContainer = new HtmlGenericControl("fieldset");
            uploadAscxContainer.ID = "fs1";
            cont.Controls.Add(uploadAscxContainer);

            HtmlGenericControl formContainer = new HtmlGenericControl("ol");
            uploadAscxContainer.Controls.Add(formContainer);

            HtmlGenericControl nameContainer = new HtmlGenericControl("li");
            formContainer.Controls.Add(nameContainer);

            LabelToolTip nameLabel = new LabelToolTip();
            nameLabel.ID = "uplCtrlName";
            nameLabel.LabelMode = true;
            nameLabel.LabelText = Resources.Messages.UplCtrl_Name;
            nameLabel.ToolTipText = Resources.Messages.UplCtrl_NameHelpBox;
            nameLabel.HelpBoxCssClass = "HelpBox";
            nameContainer.Controls.Add(nameLabel);

            this.controlName = new TextBox();
            this.controlName.ValidationGroup = validationGroup;
            this.controlName.ID = "ControlName";
            nameContainer.Controls.Add(this.controlName);

            HtmlGenericControl categoryContainer = new HtmlGenericControl("li");
            formContainer.Controls.Add(categoryContainer);

            LabelToolTip categoryLabel = new LabelToolTip();
            categoryLabel.ID = "uplCtrlCategory";
            categoryLabel.LabelMode = true;
            categoryLabel.LabelText = Resources.Messages.UplCtrl_Category;
            categoryLabel.ToolTipText = Resources.Messages.UplCtrl_CategoryHelpBox;
            categoryLabel.HelpBoxCssClass = "HelpBox";
            categoryContainer.Controls.Add(categoryLabel);

            this.categoryName = new TextBox();
            this.categoryName.ID = "CategoryName";
            categoryContainer.Controls.Add(this.categoryName);

            HtmlGenericControl fileContainer = new HtmlGenericControl("li");
            formContainer.Controls.Add(fileContainer);

            FieldLabel fileLabel = new FieldLabel();
            fileLabel.TargetID = "UploadASCX:file0";
            fileLabel.Text = "ASCX file to upload:";
            fileContainer.Controls.Add(fileLabel);

            // The whole upload control is passed to FileManager.UploadFiles later, but
            // UploadControlFromASCX requires its first uploaded file to have the .ascx extension.
            uploadASCX = new RadUpload();
            uploadASCX.ControlObjectsVisibility = ControlObjectsVisibility.None;
            uploadASCX.InitialFileInputsCount = 1;
            uploadASCX.MaxFileInputsCount = 2;
            uploadASCX.ID = "UploadASCX";
            uploadASCX.EnableEmbeddedSkins = false;
            uploadASCX.Skin = "Sitefinity";
            uploadASCX.AllowedFileExtensions = new string[] { ".ascx", ".cs", ".vb" };
            uploadASCX.OnClientFileSelected = "OnAscxFileSelected";
            fileContainer.Controls.Add(uploadASCX);

            HtmlGenericControl descriptionContainer = new HtmlGenericControl("li");
            formContainer.Controls.Add(descriptionContainer);

            FieldLabel descriptionLabel = new FieldLabel();
            descriptionLabel.TargetID = "Description";
            descriptionLabel.Text = "Description:";
            descriptionContainer.Controls.Add(descriptionLabel);

            description = new TextBox();
            this.description.TextMode = TextBoxMode.MultiLine;
            this.description.Rows = 3;
            this.description.ID = "Description";
            descriptionContainer.Controls.Add(this.description);

            // Both Upload buttons send CommandName "ascx" to the same handler, which ignores the
            // command name and branches on rbUploadAscx.
            Button uploadASCX_CmdBtn = new Button();
            uploadASCX_CmdBtn.CssClass = "CmdUpload";
            uploadASCX_CmdBtn.Text = "Upload";
            uploadASCX_CmdBtn.CommandName = "ascx";
            uploadASCX_CmdBtn.ValidationGroup = validationGroup;
            uploadASCX_CmdBtn.Command += new CommandEventHandler(btnUpload_Command);
            uploadAscxContainer.Controls.Add(uploadASCX_CmdBtn);

            this.rbUploadDLL = new RadioButton();
            this.rbUploadDLL.ID = "rbUploadDLL";
            this.rbUploadDLL.GroupName = radioGroup;
            this.rbUploadDLL.Text = "or, Upload a control as .DLL file";
            cont.Controls.Add(this.rbUploadDLL);

            HtmlGenericControl uploadDllContainer = new HtmlGenericControl("fieldset");
            uploadDllContainer.ID = "fs2";
            cont.Controls.Add(uploadDllContainer);

            HtmlGenericControl formContainer2 = new HtmlGenericControl("ol");
            uploadDllContainer.Controls.Add(formContainer2);

            HtmlGenericControl fileContainer2 = new HtmlGenericControl("li");
            formContainer2.Controls.Add(fileContainer2);

            FieldLabel fileLabel2 = new FieldLabel();
            fileLabel2.TargetID = "UploadDLL";
            fileLabel2.Text = "DLL file to upload:";
            fileContainer2.Controls.Add(fileLabel2);

            uploadDLL = new RadUpload();
            uploadDLL.ControlObjectsVisibility = ControlObjectsVisibility.None;
            uploadDLL.InitialFileInputsCount = 1;
            uploadDLL.MaxFileInputsCount = 1;
            uploadDLL.ID = "UploadDLL";
            uploadDLL.EnableEmbeddedSkins = false;
            uploadDLL.Skin = "Sitefinity";
            uploadDLL.AllowedFileExtensions = new string[] { ".dll" };
            fileContainer2.Controls.Add(uploadDLL);

            Button uploadDLL_CmdBtn = new Button();
            uploadDLL_CmdBtn.CssClass = "CmdUpload";
            uploadDLL_CmdBtn.Text = "Upload";
            uploadDLL_CmdBtn.CommandName = "ascx";
            uploadDLL_CmdBtn.Command += new CommandEventHandler(btnUpload_Command);
            uploadDllContainer.Controls.Add(uploadDLL_CmdBtn);

            // The help div is added after the fieldsets and before the commands placeholder, so it
            // renders between them.
            if (helpInfoTemplate != null)
            {
                HtmlGenericControl helpInfoC = new HtmlGenericControl("div");
                helpInfoC.Attributes.Add("class", "info");
                this.Controls.Add(helpInfoC);
                helpInfoTemplate.InstantiateIn(helpInfoC);
            }

            // The placeholder holds only the Done link, which calls Close on uplCtrlsWin in the
            // parent window, so the form expects to run inside a page whose parent defines that
            // object.
            this.commands = new PlaceHolder();

            this.Controls.Add(this.commands);

            HtmlAnchor done = new HtmlAnchor();
            done.Attributes.Add("class", "CmsButLeft ok");
            done.HRef = "javascript:parent.uplCtrlsWin.Close()";
            commands.Controls.Add(done);

            HtmlGenericControl lspan = new HtmlGenericControl("strong");
            lspan.Attributes.Add("class", "CmsButRight light");
            lspan.InnerText = Resources.Messages.DoneMessage;
            done.Controls.Add(lspan);
        }

        /// <summary>
        /// Builds a RequiredFieldValidator for the given control and group, with static display,
        /// the "validator" class and the given text.
        /// </summary>
        private RequiredFieldValidator CreateRequiredFieldValidator(string controlToValidate, string validationGroup, string message)
        {
            return new RequiredFieldValidator
            {
                CssClass = "validator",
                ControlToValidate = controlToValidate,
                ValidationGroup = validationGroup,
                Display = ValidatorDisplay.Static,
                Text = message
            };
        }

        /// <summary>
        /// Runs the upload chosen by the radio buttons and turns any exception into the shown
        /// message.
        /// </summary>
        private void btnUpload_Command(object sender, CommandEventArgs e)
        {
            // A change to bin or web.config restarts the site, and Mono then aborts the requests in
            // flight, this one too: the abort waits for a finally block, so the job is done whole.
            try
            {
            }
            finally
            {
                // Exceptions from either branch, for example from Assembly.GetTypes or from file
                // access, are caught below and shown on the form instead of failing the request.
                try
                {
                    if (this.rbUploadAscx.Checked)
                        this.UploadControlFromASCX();
                    else
                        this.UploadControlFromDLL();

                    // Tells the parent window's toolbox to refresh; it is registered whenever the
                    // branch returns without throwing, including early returns that only set
                    // message.
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "hasChanged", "parent.toolbox.RefreshNeeded = true;", true);
                }
                catch (Exception ex)
                {
                    // Only the exception text is kept for display.
                    this.message = ex.Message;
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Command events run before PreRender, so a message set by the Upload command is
            // already present here.
            if (!string.IsNullOrEmpty(this.message))
            {
                this.messageControl.Visible = true;
                this.messageControl.InnerText = this.message;
            }
            else
            {
                this.messageControl.Visible = false;
            }

            // On every render, postbacks included, the embedded ctrlUpl.js script is loaded and a
            // startup call passes this control's client ID to CmsControlUploader.Create.
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Resources.ctrlUpl.js");
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "create", string.Format("CmsControlUploader.Create('{0}');", this.ClientID), true);
        }

        /// <summary>
        /// Uploads the control from DLL.
        /// </summary>
        private void UploadControlFromDLL()
        {
            // Only the first uploaded file is inspected, and its extension is compared ignoring
            // case, so "Widgets.DLL" passes.
            if (uploadDLL.UploadedFiles.Count == 0 || !uploadDLL.UploadedFiles[0].GetExtension().Equals(".dll", StringComparison.OrdinalIgnoreCase))
            {
                this.message = "An .DLL file is required.";
                return;
            }

            DirectoryInfo bin = new DirectoryInfo(Page.Server.MapPath("~/bin/"));
            if (bin == null)
            {
                this.message = "The bin folder is missing.";
                return;

            }
            // The path is built from the uploaded file name so the assembly can be loaded from bin
            // once FileManager has written it there.
            string fullPath = Path.Combine(bin.FullName, uploadDLL.UploadedFiles[0].GetName());
            // Overwriting lets a new build of an assembly replace the copy already in bin.
            uploadDLL.OverwriteExistingFiles = true;
            Telerik.FileManager.FileManager fileManager = new Telerik.FileManager.FileManager();
            List<string> uploadedFiles = fileManager.UploadFiles(bin, uploadDLL);
            // An empty list from UploadFiles means nothing was written; the message names access
            // denied as a possible cause.
            if (uploadedFiles.Count == 0)
            {
                this.message = "The .DLL has not been uploaded. Possible reason: access denied.";
                return;
            }

            // LoadFrom loads the assembly from its bin path; GetTypes throws if any type in it
            // cannot be loaded, and that exception reaches the catch in btnUpload_Command.
            Assembly import = Assembly.LoadFrom(fullPath);
            var toolbox = Toolbox.GetInstance();

            foreach (Type type in import.GetTypes())
            {
                // Each non-abstract type deriving from System.Web.UI.Control becomes a toolbox
                // entry; all other types are skipped.
                if (type.IsSubclassOf(typeof(Control)) && !type.IsAbstract)
                {
                    ToolboxItem item = null;
                    // A ToolboxItemAttribute on the type can name a custom ToolboxItem class,
                    // which is created and initialized from the type; without one, a plain
                    // ToolboxItem is built from the type.
                    ToolboxItemAttribute att = (ToolboxItemAttribute)TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemAttribute)];
                    if ((att != null) && (att.ToolboxItemType != null))
                    {
                        item = (ToolboxItem)Activator.CreateInstance(att.ToolboxItemType);
                        try
                        {
                            item.Initialize(type);
                        }
                        catch (NotImplementedException)
                        {
                            // Mono's WebControlToolboxItem does not implement Initialize.
                            item = new ToolboxItem(type);
                        }
                    }
                    else item = new ToolboxItem(type);

                    string name = item.DisplayName;
                    // Entries are matched by display name and stored with the type as
                    // "TypeName,AssemblyName".
                    string controlType = item.TypeName + "," + item.AssemblyName;
                    ToolboxControlElement element = null;
                    //see if exist and is the same. insted of insert in the collection, replace
                    foreach (ToolboxControlElement el in toolbox.Controls)
                    {
                        // Example: an existing "Menu" with the same type string is reused; one
                        // with a different type string makes the new entry "Menu1". Only the first
                        // element with that name is compared before the loop stops.
                        if (el.Name == name)
                        {
                            if (el.Type == controlType)
                            {
                                element = el;
                            }
                            else
                            {
                                name += "1";
                            }
                            break;
                        }
                    }
                    if (element == null)
                    {
                        element = new ToolboxControlElement(name);
                        element.Type = controlType;
                    }

                    // Section comes from the item's Company and Description from the item,
                    // overwriting those values on a reused element.
                    element.Section = item.Company;
                    element.Description = item.Description;

                    toolbox.Controls.Insert(element);
                }
            }

            // All entries from the assembly are written with one Save after the loop.
            toolbox.Save();
        }

        /// <summary>
        /// Uploads the control from ASCX.
        /// </summary>
        private void UploadControlFromASCX()
        {
            // The name is trimmed, so input of only spaces counts as missing.
            string name = this.controlName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                this.message = "Control name is required.";
                return;
            }

            if (this.uploadASCX.UploadedFiles.Count == 0 || !this.uploadASCX.UploadedFiles[0].GetExtension().Equals(".ascx", StringComparison.OrdinalIgnoreCase))
            {
                this.message = "An .ASCX file is required.";
                return;
            }

            // Example: "~/UserControls" becomes "~/UserControls/"; basePath is mapped before any
            // category is appended, so it marks the allowed root.
            string path = AscxControlsTargetFolder;
            if (!path.EndsWith("/"))
                path += "/";

            string basePath = Page.Server.MapPath(path);

            string category = this.categoryName.Text.Trim();
            if (!string.IsNullOrEmpty(category))
                path = path + category.Replace(' ', '_') + "/";

            string logicalPath = Page.Server.MapPath(path);
            // Rejects a category whose mapped folder resolves outside basePath, such as "../bin".
            if (!IsWithinFolder(logicalPath, basePath))
            {
                this.message = "The category name is not valid.";
                return;
            }
            DirectoryInfo folder = new DirectoryInfo(logicalPath);
            if (folder == null || !folder.Exists)
                folder = Directory.CreateDirectory(logicalPath);

            this.uploadASCX.OverwriteExistingFiles = true;
            Telerik.FileManager.FileManager fileManager = new Telerik.FileManager.FileManager();
            List<string> uploadedFiles = fileManager.UploadFiles(folder, this.uploadASCX);
            if (uploadedFiles.Count == 0)
            {
                this.message = "The .ascx file has not been uploaded. Possible reason: access denied.";
                return;
            }

            var toolbox = Toolbox.GetInstance();

            ToolboxControlElement newControl = new ToolboxControlElement(name);
            // Section uses the raw category text, not the folder form: "My Widgets" stays "My
            // Widgets" here while the folder is My_Widgets; an empty category becomes "Misc".
            newControl.Section = string.IsNullOrEmpty(this.categoryName.Text) ? "Misc" : this.categoryName.Text;
            // The URL is the virtual folder plus the first uploaded file name, for example
            // "~/UserControls/My_Widgets/Banner.ascx".
            newControl.Url = path + this.uploadASCX.UploadedFiles[0].GetName();
            if (!string.IsNullOrEmpty(this.description.Text))
            {
                newControl.Description = this.description.Text;
            }
            toolbox.Controls.Insert(newControl);
            toolbox.Save();
        }

        /// <summary>
        /// Both paths are made absolute with GetFullPath, which resolves "." and "..". Each is
        /// trimmed of trailing separators and given exactly one, then compared by prefix ignoring
        /// case. The added separator keeps "C:\site\UserControls2\" from matching the root
        /// "C:\site\UserControls\". A target equal to the root returns true, as when no category is
        /// given.
        /// </summary>
        private static bool IsWithinFolder(string folder, string baseFolder)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// Wraps the "telerik/cms" section of web.config for toolbox edits. GetInstance returns a
        /// new instance on each call, so every upload reads the configuration afresh. Controls must
        /// be read before Save, because Save does nothing while the configuration is unopened.
        /// </summary>
        class Toolbox
        {
            private System.Configuration.Configuration cfg;
            private SectionHandler cmsHandler;

            public static Toolbox GetInstance()
            {
                return new Toolbox();
            }

            public Toolbox()
            {

            }

            public ToolBoxControlCollection Controls
            {
                get
                {
                    // The application's root web.config is opened on first access and cached with
                    // its section, so later reads and Save work on the same in-memory collection.
                    if (cfg == null)
                    {
                        cfg = WebConfigurationManager.OpenWebConfiguration("~/");
                        cmsHandler = (SectionHandler)cfg.GetSection("telerik/cms");
                    }

                    return cmsHandler.ToolboxControls;
                }
            }

            /// <summary>
            /// Writes the toolbox list into the file in place: Mono's Configuration.Save drops the
            /// section's other settings (the providers' attributes) that it did not change.
            /// </summary>
            public void Save()
            {
                if (cfg == null)
                    return;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Keeping whitespace leaves the rest of the file's layout as it was; only the
                // toolbox list is rewritten.
                doc.PreserveWhitespace = true;
                doc.Load(cfg.FilePath);
                System.Xml.XmlNode cms = doc.SelectSingleNode("/configuration/telerik/cms");
                // The toolboxControls node is reused or appended; RemoveAll clears its children
                // and attributes before the list is rebuilt from the in-memory collection.
                System.Xml.XmlNode list = cms.SelectSingleNode("toolboxControls") ?? cms.AppendChild(doc.CreateElement("toolboxControls"));
                list.RemoveAll();
                foreach (ToolboxControlElement element in cmsHandler.ToolboxControls)
                {
                    System.Xml.XmlElement add = doc.CreateElement("add");
                    foreach (PropertyInformation property in element.ElementInformation.Properties)
                    {
                        string value = Convert.ToString(property.Value, System.Globalization.CultureInfo.InvariantCulture);
                        // A property becomes an attribute when it is required or when its
                        // invariant-culture text differs from its default's, so default values
                        // stay implicit; a Description equal to its default is left out.
                        if (property.IsRequired || value != Convert.ToString(property.DefaultValue, System.Globalization.CultureInfo.InvariantCulture))
                            add.SetAttribute(property.Name, value);
                    }
                    list.AppendChild(add);
                }
                // The edited document overwrites the same file that was opened as the
                // configuration.
                doc.Save(cfg.FilePath);
            }
        }
    }
}
