// Stand-in for the Telerik.Security library: where its stand-ins keep their files.
using System;
using System.IO;
using System.Web.Hosting;
using System.Xml;

namespace Telerik.Security
{
	/// <summary>
	/// Maps data files to the site's App_Data folder, and loads and saves them as XML.
	/// </summary>
	internal static class AppData
	{
		/// <summary>
		/// Full path of a "~/..." path, a plain file name (put in App_Data) or a rooted path.
		/// Outside a web host "~" is the application's base folder.
		/// </summary>
		public static string MapPath(string path)
		{
			if (Path.IsPathRooted(path))
				return path;
			if (!path.StartsWith("~/", StringComparison.Ordinal))
				path = "~/App_Data/" + path;
			if (HostingEnvironment.IsHosted)
				return HostingEnvironment.MapPath(path);
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(2).Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Loads the file, or returns a document with an empty root when there is none yet.
		/// </summary>
		public static XmlDocument Load(string file, string rootName)
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(file))
				doc.Load(file);
			else
				doc.AppendChild(doc.CreateElement(rootName));
			return doc;
		}

		/// <summary>
		/// Writes the document through a temporary file, so a failed write leaves the old file.
		/// </summary>
		public static void Save(XmlDocument doc, string file)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			string temp = file + ".tmp";
			doc.Save(temp);
			if (File.Exists(file))
				File.Delete(file);
			File.Move(temp, file);
		}

		public static string Attr(XmlElement e, string name, string missing)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : missing;
		}
	}
}
