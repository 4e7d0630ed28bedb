// Stand-in for the Telerik.Web.UI library: the script and style sheet managers.
using System;
using System.Web.UI;

namespace Telerik.Web.UI
{
	/// <summary>A plain ScriptManager: scripts are served one by one, so there is no combining handler to detect.</summary>
	public class RadScriptManager : ScriptManager
	{
		public bool EnableHandlerDetection { get; set; } = true;
	}

	/// <summary>Marks its page as having a style sheet manager; no style sheets are combined.</summary>
	public class RadStyleSheetManager : Control
	{
		public bool EnableHandlerDetection { get; set; } = true;

		/// <summary>The manager on the page, or null.</summary>
		public static RadStyleSheetManager GetCurrent(Page page)
		{
			return page.Items[typeof(RadStyleSheetManager)] as RadStyleSheetManager;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.Items[typeof(RadStyleSheetManager)] = this;
		}
	}
}
