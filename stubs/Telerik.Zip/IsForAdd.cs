// Stand-in for the Telerik.Zip library: the filter deciding what goes into an archive.
namespace Telerik.Zip
{
	/// <summary>
	/// Decides whether an item goes into the archive (for a folder: whether it is walked).
	/// folderRelativePath is "\"-separated and relative to the archive root, e.g. "\App_Data":
	/// for a file, the path of the folder holding it ("" at the root); for a folder, its own path.
	/// </summary>
	public delegate bool IsForAdd(IFileSystemItem item, string folderRelativePath);
}
