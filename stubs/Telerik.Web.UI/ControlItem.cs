// Stand-in for the Telerik.Web.UI library: the base of tree nodes and tabs.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>An item of a list control: a text (HTML) and a value, plus the WebControl styling.</summary>
	public class ControlItem : WebControl
	{
		public string Text { get; set; } = string.Empty;
		public string Value { get; set; } = string.Empty;
	}
}
