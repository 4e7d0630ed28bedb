// Stand-in for the Nolics.Engine library: the CMS imports Nolics.Engine but uses nothing from it;
// this keeps the namespace in the assembly.
namespace Nolics.Engine
{
	internal static class NamespaceDoc
	{
	}
}
