// Stand-in for the Telerik.FileManager library: the folder chosen in a folder browser.
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.FileManager.WebControls
{
	/// <summary>
	/// Keeps the selected folder across postbacks and shows its name.
	/// </summary>
	public class FoldersNavigation : WebControl
	{
		public DirectoryInfo SelectedFolder
		{
			get
			{
				string path = (string)this.ViewState["SelectedFolder"];
				return path == null ? null : new DirectoryInfo(path);
			}
			set
			{
				this.ViewState["SelectedFolder"] = value == null ? null : value.FullName;
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			DirectoryInfo folder = this.SelectedFolder;
			if (folder != null)
				writer.WriteEncodedText(folder.Name);
		}
	}
}
