// Stand-in for the Telerik.Web.UI library: the page base that would host partial rendering.
using System.Web.UI;

namespace Telerik.Web.UI
{
	/// <summary>A plain page: without a client framework there is nothing to add to Page.</summary>
	public class RadAjaxPage : Page
	{
	}
}
