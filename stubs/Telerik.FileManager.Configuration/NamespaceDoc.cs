// Stand-in for the Telerik.FileManager library: the CMS imports Telerik.FileManager.Configuration
// but uses nothing from it; this keeps the namespace in the assembly.
namespace Telerik.FileManager.Configuration
{
	internal static class NamespaceDoc
	{
	}
}
