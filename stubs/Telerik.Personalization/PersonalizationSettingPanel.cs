// Stand-in for the Telerik.Personalization library: base of the panels of the user's settings
// page.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Personalization
{
	/// <summary>
	/// A panel of personal settings; it saves through <see cref="SettingManager"/> and reports
	/// through <see cref="SaveClicked"/>.
	/// </summary>
	public abstract class PersonalizationSettingPanel : WebControl, INamingContainer
	{
		/// <summary>
		/// Whether the current user may see the panel.
		/// </summary>
		public abstract bool CanBecomeVisible { get; }

		/// <summary>
		/// The panel's title on the settings page.
		/// </summary>
		public string SettingText { get; set; }

		/// <summary>
		/// The .ascx that holds the panel's layout.
		/// </summary>
		public string TemplatePath { get; set; }

		protected PersonalizationManager SettingManager
		{
			get { return PersonalizationManager.DefaultInstance; }
		}

		/// <summary>
		/// Raised after a save; CommandName is "Error" or "Saved", CommandArgument the message.
		/// </summary>
		public event CommandEventHandler SaveClicked;

		protected void RaiseSaveClicked(bool isError, string message)
		{
			if (this.SaveClicked != null)
				this.SaveClicked(this, new CommandEventArgs(isError ? "Error" : "Saved", message));
		}
	}
}
