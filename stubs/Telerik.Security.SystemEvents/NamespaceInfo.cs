// Stand-in for the Telerik.Security library: the namespace Telerik.Security.SystemEvents, which the CMS
// code imports but takes nothing from.
namespace Telerik.Security.SystemEvents
{
	internal static class NamespaceInfo
	{
	}
}
