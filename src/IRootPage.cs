using Telerik.Security.Permissions;

namespace Telerik.Cms
{
	/// <summary>
	/// The root of the page tree: holds the top level pages and their inherited permissions.
	/// </summary>
	public interface IRootPage : IPage, IPagesContainer, ISecured
	{
	}
}
