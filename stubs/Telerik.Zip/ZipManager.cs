// Stand-in for the Telerik.Zip library: builds zip files with System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Telerik.Zip
{
	/// <summary>
	/// Creates zip files and adds folders' files to them. Each call writes the zip file at once.
	/// </summary>
	public class ZipManager
	{
		/// <summary>
		/// Creates an empty zip file at the path (replacing one that exists), with its folder.
		/// </summary>
		public IZipArchive CreateZipArchive(string path)
		{
			path = Path.GetFullPath(path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (FileStream stream = new FileStream(path, FileMode.Create))
			using (new ZipArchive(stream, ZipArchiveMode.Create))
			{
			}
			return new ZipFileArchive(path);
		}

		/// <summary>
		/// Adds the files under the folder, at the archive root, that the filter accepts.
		/// </summary>
		public void AddFilesToArchive(IZipArchive archive, string folderPath, IsForAdd isForAdd)
		{
			this.AddFilesToArchive(archive, folderPath, string.Empty, isForAdd);
		}

		/// <summary>
		/// Adds the files under the folder that the filter accepts, under pathInArchive
		/// ("\"-separated, e.g. @"\App_Data\Import").
		/// </summary>
		public void AddFilesToArchive(IZipArchive archive, string folderPath, string pathInArchive, IsForAdd isForAdd)
		{
			string zipPath = ((ZipFileArchive)archive).Path;
			string root = (pathInArchive ?? string.Empty).Trim('\\');
			using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Update))
				AddFolder(zip, zipPath, new DirectoryInfo(folderPath), root.Length == 0 ? string.Empty : "\\" + root, isForAdd);
		}

		private static void AddFolder(ZipArchive zip, string zipPath, DirectoryInfo folder, string relativePath, IsForAdd isForAdd)
		{
			foreach (FileSystemInfo info in folder.GetFileSystemInfos())
			{
				// Symbolic links only give other names to what is already there.
				if ((info.Attributes & FileAttributes.ReparsePoint) != 0 || info.FullName == zipPath)
					continue;
				string itemPath = relativePath + "\\" + info.Name;
				DirectoryInfo subfolder = info as DirectoryInfo;
				if (subfolder != null)
				{
					if (isForAdd(new FolderItem(subfolder), itemPath))
						AddFolder(zip, zipPath, subfolder, itemPath, isForAdd);
				}
				else if (isForAdd(new FileItem((FileInfo)info), relativePath))
				{
					zip.CreateEntryFromFile(info.FullName, itemPath.TrimStart('\\').Replace('\\', '/'));
				}
			}
		}

		private class ZipFileArchive : IZipArchive
		{
			public readonly string Path;

			public ZipFileArchive(string path)
			{
				this.Path = path;
			}
		}

		private class FileItem : IAbstractFile
		{
			private readonly FileInfo file;

			public FileItem(FileInfo file)
			{
				this.file = file;
			}

			public string Name
			{
				get { return this.file.Name; }
			}

			public Stream OpenRead()
			{
				return this.file.OpenRead();
			}
		}

		private class FolderItem : IAbstractFolder
		{
			private readonly DirectoryInfo folder;

			public FolderItem(DirectoryInfo folder)
			{
				this.folder = folder;
			}

			public string Name
			{
				get { return this.folder.Name; }
			}
		}
	}
}
