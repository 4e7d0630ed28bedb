// Stand-in for the Telerik.FileManager library: data of a file or folder event.
using System;

namespace Telerik.FileManager
{
	public class FileSystemEventArgs : EventArgs
	{
		private readonly string path;

		public FileSystemEventArgs(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// The physical path of the file or folder.
		/// </summary>
		public string Path
		{
			get { return this.path; }
		}
	}
}
