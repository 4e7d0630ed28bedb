// Stand-in for the Telerik.Caching library: an object whose cached output depends on more data.
using System.Web.Caching;

namespace Telerik.Caching
{
	/// <summary>An object (e.g. a control on a cached page) that adds dependencies to the cached output.</summary>
	public interface ICacheableObject
	{
		CacheDependency[] GetDependencies();
	}
}
