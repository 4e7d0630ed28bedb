// Stand-in for the Telerik.Localization library: the CMS imports Telerik.Localization.Web but uses
// nothing from it; this keeps the namespace in the assembly.
namespace Telerik.Localization.Web
{
	internal static class NamespaceDoc
	{
	}
}
