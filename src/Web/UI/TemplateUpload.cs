/*
 * A composite control lets a user name a page template and upload its master page file into the
 * ~/App_Master folder, then raises events so the hosting page can react. CreateChildControls picks
 * an item template, builds a Container from it and wires the Back and Upload buttons to
 * Button_Command. On Upload, a template is created from the entered name, the files are handed to
 * the file manager for that folder, and the first returned file name becomes the template's master
 * page before it is saved. Error and success texts are kept in fields and shown in OnPreRender,
 * after the command has run. The selected folder path is kept in view state so folder commands act
 * on it across postbacks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;
using Telerik.Web.UI;
using Telerik.Web.UI.Upload;
using Telerik.Web.UI.Widgets;
using Telerik.Workflow;
using Telerik.FileManager;
using Telerik.FileManager.WebControls;

namespace Telerik.Cms.Web.UI
{
	public class TemplateUpload : CompositeControl
	{
		/// <summary>
		/// Root of the folder tree: SelectedNode falls back to its physical path, and DeleteFolder
		/// refuses to delete it.
		/// </summary>
		private const string FOLDERTREEPATH = "~/App_Master";
		private Container container;
		private Telerik.FileManager.FileManager fileManager;
		private FoldersNavigation foldersNavigation;
		private System.Web.UI.HtmlControls.HtmlGenericControl questionDiv;
		/// <summary>
		/// Filled by uploader_FileExists, with filesCount as the index of the next free slot.
		/// </summary>
		private UploadedFile[] _filesToOverwrite;
		private int filesCount;
		private HtmlGenericControl errorMessage;
		private string error;
		private string succeed;
		private HtmlGenericControl succeedMessage;
		private HtmlGenericControl toolsDiv;

		/// <summary>
		/// While false, the Upload command skips creating and saving a template and only raises
		/// Upload; uploader_FileExists clears it.
		/// </summary>
		private bool saveTemplate = true;
		private ITemplate template;


		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		/// <summary>
		/// Physical path of the folder chosen in the tree, stored in view state so it survives
		/// postbacks; with nothing stored it maps FOLDERTREEPATH.
		/// </summary>
		private string SelectedNode
		{
			get
			{
				if (ViewState["selectedNode"] == null)
				{
					return this.Page.Server.MapPath(FOLDERTREEPATH);
				}

				return (string)ViewState["selectedNode"];
			}
			set
			{
				ViewState["selectedNode"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a succeed message to be displayed with the form for user input.  
		/// </summary>
		public string SucceedMessage
		{
			get { return succeed; }
			set { succeed = value; }
		}

		/// <summary>
		/// Gets or sets the item template for the page layout.
		/// </summary>
		[
		Browsable(false),
		DefaultValue(null),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public ITemplate ItemTemplate
		{
			get { return template; }
			set { template = value; }
		}

		/// <summary>
		/// Gets or sets the fileManager property - it is lazy initialized and thus
		/// this property must be used for accessing the field.
		/// </summary>
		private Telerik.FileManager.FileManager FileManager
		{
			get
			{
				if (this.fileManager == null)
				{
					fileManager = new Telerik.FileManager.FileManager();
				}

				return fileManager;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// container is null until child controls exist; clearing here leaves only messages
			// that OnPreRender sets later in this request.
			base.OnLoad(e);

			if (this.container != null)
			{
				this.container.ShowMessage(string.Empty, MessageMode.Info);
			}
		}

		/// <summary>
		/// Creates the child controls of the TemplateUpload control.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first makes a repeated call rebuild the children rather than add a second
			// container.
			this.Controls.Clear();

			if (this.template == null && this.Page != null)
			{
				// A configured template file is used only when it exists on disk; otherwise the
				// empty DefaultTemplate is used.
				string masterPageUploaderTemplate = ConfigHelper.Handler.MasterPageUploaderTemplate;
				if (File.Exists(this.Page.MapPath(masterPageUploaderTemplate)))
				{
					this.template = this.Page.LoadTemplate(masterPageUploaderTemplate);
				}
			}
			if (this.template == null)
			{
				this.template = new DefaultTemplate();
			}

			this.container = new Container(this);
			// The Container properties find controls by ID in the instantiated template, so the
			// template is expected to supply backButton, uploadButton, templateName and
			// masterPageUploader.
			this.template.InstantiateIn(this.container);

			this.container.BackButton.CommandName = "Back";
			this.container.BackButton.Command += new CommandEventHandler(this.Button_Command);

			this.container.UploadButton.CommandName = "Upload";
			this.container.UploadButton.Command += new CommandEventHandler(this.Button_Command);

			this.Controls.Add(this.container);
		}

		/// <summary>
		/// Runs after postback events, so messages set by Button_Command are shown; the error call
		/// comes after the success call.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (this.container != null && !string.IsNullOrEmpty(this.SucceedMessage))
			{
				this.container.ShowMessage(this.SucceedMessage, MessageMode.Info);
			}
			if (this.container != null && !string.IsNullOrEmpty(this.error))
			{
				this.container.ShowMessage(this.error, MessageMode.Error);
			}
		}

		/// <summary>
		/// Occurs when the Back button is clicked.  
		/// </summary>
		public event CommandEventHandler Cancel;

		/// <summary>
		/// Returns the stored file names relative to ~/App_Master/, which is how the catch in
		/// Button_Command rebuilds their paths.
		/// </summary>
		private IList<string> SaveMasterPage(RadUpload uploader)
		{
			string serverPath = this.Page.Server.MapPath("~/App_Master/");

			return this.FileManager.UploadFiles(new DirectoryInfo(serverPath), uploader);

		}

		/// <summary>
		/// Dispatches on CommandName; CreateChildControls wires only Back and Upload here, while
		/// AddFolder and DeleteFolder serve controls raising those commands.
		/// </summary>
		private void Button_Command(object sender, CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Back":
					OnCancel(e);
					break;
				case "Upload":

					if (saveTemplate == true)
					{
						CmsManager templatesManager = new CmsManager();

						// The template is created from the name before the upload; if no file was
						// stored, the error is set and Upload is not raised.
						IPageTemplate pageTemplate = templatesManager.CreateTemplate(container.NameBox.Text);
						IList<string> uploadedFiles = this.SaveMasterPage(container.MasterPageUploader);
						if (uploadedFiles.Count == 0)
						{
							error = Messages.NotSelectedMasterPage;
							return;
						}

						try
						{
							// Only the first name counts: if the upload returns "Site.master" and
							// "Other.master", MasterPage becomes "Site.master".
							pageTemplate.MasterPage = uploadedFiles[0].ToString();
							templatesManager.SaveTemplate(pageTemplate);
						}
						catch (ArgumentException ex)
						{
							// The stored files are removed again, so the same file can be uploaded under another name.
							foreach (string uploadedFile in uploadedFiles)
							{
								this.FileManager.DeleteFile(new FileInfo(this.Page.Server.MapPath("~/App_Master/" + uploadedFile)));
							}
							// The message is shown as an error in OnPreRender, and Upload is not
							// raised.
							error = ex.Message;
							return;
						}

					}
					// Reached after a successful save, or directly when saveTemplate is false.
					OnUpload(e);
					break;
				case "AddFolder":
					// Creates a folder named "NewFolder" inside the currently selected folder.
					this.FileManager.CreateNewFolder(SelectedNode, "NewFolder");
					break;
				case "DeleteFolder":
					// The App_Master root itself is never deleted; after a subfolder is deleted,
					// the tree selection moves to its parent.
					if (SelectedNode != this.Page.Server.MapPath(FOLDERTREEPATH))
					{
						this.FileManager.DeleteDirectory(new DirectoryInfo(this.SelectedNode));
						foldersNavigation.SelectedFolder = foldersNavigation.SelectedFolder.Parent;
					}
					break;
			}
		}

		/// <summary>
		/// Occurs when the Upload button is clicked and the template has been saved.
		/// </summary>
		public event CommandEventHandler Upload;

		/// <summary>
		/// Occurs when an error occurs.  
		/// </summary>
		public event EventHandler<ErrorMessageEventArgs> Error;

		/// <summary>
		/// Used when no template is given or configured; it adds no controls.
		/// </summary>
		private class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{

			}
		}

		/// <summary>
		/// Wraps the instantiated template; each property finds its control by ID on first use and
		/// caches it in a field.
		/// </summary>
		private class Container : GenericContainer<TemplateUpload>
		{
			private IButtonControl backButton;
			private IButtonControl uploadButton;
			private IEditableTextControl name;
			private RadUpload masterPageUploader;

			public Container(TemplateUpload owner)
				: base(owner)
			{
			}

			public IButtonControl BackButton
			{
				[DebuggerStepThrough]
				get
				{
					if (this.backButton == null)
					{
						// Found as a Control and then cast, so the control with ID "backButton"
						// must implement IButtonControl.
						this.backButton = (IButtonControl)this.FindRequiredControl<Control>("backButton");
					}
					return this.backButton;
				}

			}

			public IButtonControl UploadButton
			{
				[DebuggerStepThrough]
				get
				{
					if (this.uploadButton == null)
					{
						this.uploadButton = (IButtonControl)this.FindRequiredControl<Control>("uploadButton");
					}
					return this.uploadButton;
				}
			}

			public IEditableTextControl NameBox
			{
				[DebuggerStepThrough]
				get
				{
					if (this.name == null)
					{
						this.name = (IEditableTextControl)this.FindRequiredControl<Control>("templateName");
					}
					return this.name;
				}
			}

			public RadUpload MasterPageUploader
			{
				[DebuggerStepThrough]
				get
				{
					if (this.masterPageUploader == null)
					{
						this.masterPageUploader = this.FindRequiredControl<RadUpload>("masterPageUploader");
					}
					return this.masterPageUploader;
				}
			}
		}

		#region Protected members

		/// <summary>
		/// Raises the Cancel event.
		/// </summary>
		/// <param name="e">Command event parameters.</param>
		protected void OnCancel(CommandEventArgs e)
		{
			// The event is raised only when a handler is attached; the same check guards Upload
			// and Error.
			if (this.Cancel != null)
			{
				this.Cancel(this, e);
			}
		}

		/// <summary>
		/// Raises the Upload event.
		/// </summary>
		/// <param name="e">Command event parameters.</param>
		protected void OnUpload(CommandEventArgs e)
		{
			if (this.Upload != null)
			{
				this.Upload(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="Error"/> event.
		/// </summary>
		/// <param name="e">
		/// An <see cref="ErrorMessageEventArgs"/> instance containing the event data.
		/// </param>
		protected void OnError(ErrorMessageEventArgs e)
		{
			if (this.Error != null)
			{
				this.Error(this, e);
			}
		}

		#endregion

		#region File and Folder operations

		private void noButton_Command(object sender, CommandEventArgs e)
		{
			// Hides the question area without changing saveTemplate or the pending files.
			this.questionDiv.Visible = false;
		}



		private void yesButton_Command(object sender, CommandEventArgs e)
		{
			// Hides the question area the same way as the No button.
			this.questionDiv.Visible = false;
		}

		#endregion

		#region Event handlers

		private void manageFiles_SelectedFolderChanged(object source, Telerik.FileManager.FileSystemEventArgs e)
		{
			// Stores the new path in view state so SelectedNode follows the tree selection.
			SelectedNode = e.Path;
		}

		private void uploader_FileExists(object sender, UploadedFileEventArgs e)
		{
			// The array is sized once, on the first reported file, to the uploader's total count;
			// e.g. with 3 files of which 2 already exist, slots 0 and 1 are filled.
			if (_filesToOverwrite == null)
			{
				filesCount = 0;
				_filesToOverwrite = new UploadedFile[((RadUpload)sender).UploadedFiles.Count];
			}

			// Stops the Upload command from saving a template and shows the question area.
			saveTemplate = false;
			questionDiv.Visible = true;

			_filesToOverwrite[filesCount++] = e.UploadedFile;
		}

		#endregion
	}
}
