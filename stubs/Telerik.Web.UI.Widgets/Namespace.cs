// Stand-in for the Telerik.Web.UI.Widgets namespace of its library: the code imports it and uses nothing from it,
// so one internal type makes the namespace exist for those imports.
namespace Telerik.Web.UI.Widgets
{
	internal static class NamespaceMarker
	{
	}
}
