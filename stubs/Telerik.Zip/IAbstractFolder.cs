// Stand-in for the Telerik.Zip library: a folder offered to an archive filter.
namespace Telerik.Zip
{
	public interface IAbstractFolder : IFileSystemItem
	{
	}
}
