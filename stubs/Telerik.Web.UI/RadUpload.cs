// Stand-in for the Telerik.Web.UI library: file inputs and the files posted through them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>Which of the upload's extra buttons are shown; with no client framework there are none.</summary>
	[Flags]
	public enum ControlObjectsVisibility
	{
		None = 0
	}

	/// <summary>A file posted through a RadUpload.</summary>
	public class UploadedFile
	{
		private readonly HttpPostedFile file;

		internal UploadedFile(HttpPostedFile file)
		{
			this.file = file;
		}

		/// <summary>The file name without the client's folders (which may be Windows paths).</summary>
		public string GetName()
		{
			return file.FileName.Substring(file.FileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
		}

		/// <summary>The extension with its dot, e.g. ".ascx".</summary>
		public string GetExtension()
		{
			return Path.GetExtension(GetName());
		}

		public void SaveAs(string fileName)
		{
			file.SaveAs(fileName);
		}
	}

	public class UploadedFileCollection : ReadOnlyCollection<UploadedFile>
	{
		internal UploadedFileCollection(IList<UploadedFile> files)
			: base(files)
		{
		}
	}

	public class UploadedFileEventArgs : EventArgs
	{
		public UploadedFileEventArgs(UploadedFile file)
		{
			UploadedFile = file;
		}

		public UploadedFile UploadedFile { get; private set; }
	}

	/// <summary>
	/// Renders InitialFileInputsCount file inputs (at most MaxFileInputsCount, when set) and makes
	/// the form post multipart data. UploadedFiles are the files posted through them whose
	/// extension is allowed.
	/// </summary>
	public class RadUpload : WebControl
	{
		public RadUpload()
			: base(HtmlTextWriterTag.Div)
		{
			InitialFileInputsCount = 1;
			AllowedFileExtensions = new string[0];
		}

		public ControlObjectsVisibility ControlObjectsVisibility { get; set; }
		public int InitialFileInputsCount { get; set; }
		public int MaxFileInputsCount { get; set; }
		/// <summary>Extensions with their dot; empty allows any.</summary>
		public string[] AllowedFileExtensions { get; set; }
		/// <summary>Client handler called when a file is chosen; args.get_fileInputField() is the input.</summary>
		public string OnClientFileSelected { get; set; }
		/// <summary>Read by whoever saves the files.</summary>
		public bool OverwriteExistingFiles { get; set; }
		public bool EnableEmbeddedSkins { get; set; }
		public string Skin { get; set; }

		public UploadedFileCollection UploadedFiles
		{
			get
			{
				List<UploadedFile> files = new List<UploadedFile>();
				HttpFileCollection posted = Context.Request.Files;
				for (int i = 0; i < posted.Count; i++)
				{
					UploadedFile file = new UploadedFile(posted[i]);
					if (posted.GetKey(i).StartsWith(UniqueID + "$file", StringComparison.Ordinal) && posted[i].FileName.Length > 0 &&
						(AllowedFileExtensions.Length == 0 || Array.Exists(AllowedFileExtensions, x => x.Equals(file.GetExtension(), StringComparison.OrdinalIgnoreCase))))
						files.Add(file);
				}
				return new UploadedFileCollection(files);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page.Form != null)
				Page.Form.Enctype = "multipart/form-data";
			if (!string.IsNullOrEmpty(OnClientFileSelected))
				ClientEvents.Register(Page);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			int count = MaxFileInputsCount > 0 ? Math.Min(InitialFileInputsCount, MaxFileInputsCount) : InitialFileInputsCount;
			for (int i = 0; i < Math.Max(count, 1); i++)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
				writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$file" + i);
				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "file" + i);
				if (AllowedFileExtensions.Length > 0)
					writer.AddAttribute("accept", string.Join(",", AllowedFileExtensions));
				if (!string.IsNullOrEmpty(OnClientFileSelected))
					writer.AddAttribute("onchange", ClientEvents.Call(OnClientFileSelected, ClientID));
				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
		}
	}
}
