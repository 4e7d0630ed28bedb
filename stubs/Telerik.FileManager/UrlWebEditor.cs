// Stand-in for the Telerik.FileManager library: an editor for the URL of a file.
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace Telerik.FileManager
{
	/// <summary>
	/// Edits the URL of a file (e.g. "~/Files/report.pdf") in a text box.
	/// </summary>
	public class UrlWebEditor : WebUITypeEditor<string>
	{
		private TextBox url;

		public override string Value
		{
			get
			{
				this.EnsureChildControls();
				return this.url.Text;
			}
			set
			{
				this.EnsureChildControls();
				this.url.Text = value;
			}
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			this.url = new TextBox();
			this.url.ID = "url";
			this.Controls.Add(this.url);
		}
	}
}
