// Stand-in for the Telerik.Zip library: a file offered to an archive filter.
using System.IO;

namespace Telerik.Zip
{
	public interface IAbstractFile : IFileSystemItem
	{
		Stream OpenRead();
	}
}
