// Stand-in for the Nolics.Engine library: the CMS imports Nolics.Engine.Controls but uses nothing from it;
// this keeps the namespace in the assembly.
namespace Nolics.Engine.Controls
{
	internal static class NamespaceDoc
	{
	}
}
