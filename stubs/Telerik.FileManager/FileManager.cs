// Stand-in for the Telerik.FileManager library: file and folder operations on the site's disk.
using System;
using System.Collections.Generic;
using System.IO;
using Telerik.Web.UI;

namespace Telerik.FileManager
{
	/// <summary>
	/// Uploads, creates and deletes files and folders.
	/// </summary>
	public class FileManager
	{
		/// <summary>
		/// Saves the uploaded files into the folder and returns the names of those saved. A file
		/// that exists is kept unless the upload allows overwriting; a file that cannot be
		/// written is left out.
		/// </summary>
		public List<string> UploadFiles(DirectoryInfo folder, RadUpload upload)
		{
			List<string> saved = new List<string>();
			folder.Create();
			for (int i = 0; i < upload.UploadedFiles.Count; i++)
			{
				UploadedFile file = upload.UploadedFiles[i];
				string name = file.GetName();
				string path = Path.Combine(folder.FullName, name);
				if (File.Exists(path) && !upload.OverwriteExistingFiles)
					continue;
				try
				{
					file.SaveAs(path);
					saved.Add(name);
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (IOException)
				{
				}
			}
			return saved;
		}

		/// <summary>
		/// Creates a folder with the given name in the parent folder, numbering the name
		/// ("NewFolder1", ...) when it is taken.
		/// </summary>
		public DirectoryInfo CreateNewFolder(string parentPath, string name)
		{
			string path = Path.Combine(parentPath, name);
			for (int i = 1; Directory.Exists(path) || File.Exists(path); i++)
				path = Path.Combine(parentPath, name + i);
			return Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Deletes the folder with all it holds.
		/// </summary>
		public void DeleteDirectory(DirectoryInfo folder)
		{
			if (folder.Exists)
				folder.Delete(true);
		}

		/// <summary>
		/// Deletes the file if it exists.
		/// </summary>
		public void DeleteFile(FileInfo file)
		{
			if (file.Exists)
				file.Delete();
		}
	}
}
