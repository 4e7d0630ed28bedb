// Stand-in for the Telerik.Zip library: a file or folder offered to an archive filter.
namespace Telerik.Zip
{
	public interface IFileSystemItem
	{
		string Name { get; }
	}
}
