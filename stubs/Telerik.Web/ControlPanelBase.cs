// Stand-in for the Telerik.Web library: the base of module and tool control panels.
using System.Web.UI.WebControls;

namespace Telerik.Web
{
	/// <summary>A control panel with the title its host shows above it.</summary>
	public class ControlPanelBase : CompositeControl
	{
		public ControlPanelBase(string title)
		{
			Title = title;
		}

		public string Title { get; set; }
	}
}
