// Stand-in for the Telerik.UI namespace of its library: the code imports it and uses nothing from it,
// so one internal type makes the namespace exist for those imports.
namespace Telerik.UI
{
	internal static class NamespaceMarker
	{
	}
}
