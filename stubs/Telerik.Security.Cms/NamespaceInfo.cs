// Stand-in for the Telerik.Security library: the namespace Telerik.Security.Cms, which the CMS
// code imports but takes nothing from.
namespace Telerik.Security.Cms
{
	internal static class NamespaceInfo
	{
	}
}
