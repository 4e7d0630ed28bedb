// Stand-in for the Nolics.Engine library: the CMS imports Nolics.Engine.Management but uses nothing from it;
// this keeps the namespace in the assembly.
namespace Nolics.Engine.Management
{
	internal static class NamespaceDoc
	{
	}
}
