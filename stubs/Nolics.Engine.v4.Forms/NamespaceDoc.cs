// Stand-in for the Nolics.Engine library: the CMS imports Nolics.Engine.v4.Forms but uses nothing from it;
// this keeps the namespace in the assembly.
namespace Nolics.Engine.v4.Forms
{
	internal static class NamespaceDoc
	{
	}
}
