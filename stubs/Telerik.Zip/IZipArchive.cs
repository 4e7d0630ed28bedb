// Stand-in for the Telerik.Zip library: a zip file made by ZipManager.
namespace Telerik.Zip
{
	/// <summary>
	/// A zip file made by <see cref="ZipManager.CreateZipArchive"/>; files are added with
	/// <see cref="ZipManager.AddFilesToArchive(IZipArchive, string, IsForAdd)"/>.
	/// </summary>
	public interface IZipArchive
	{
	}
}
