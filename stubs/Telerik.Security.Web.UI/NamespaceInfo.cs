// Stand-in for the Telerik.Security library: the namespace Telerik.Security.Web.UI, which the CMS
// code imports but takes nothing from.
namespace Telerik.Security.Web.UI
{
	internal static class NamespaceInfo
	{
	}
}
