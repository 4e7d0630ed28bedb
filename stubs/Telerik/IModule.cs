// Stand-in for the Telerik framework library: a module of the site.
namespace Telerik
{
	/// <summary>A module of the site.</summary>
	public interface IModule
	{
		/// <summary>The name the module is known by (in URLs and file names).</summary>
		string Name { get; }

		/// <summary>The title shown to users.</summary>
		string Title { get; }
	}
}
