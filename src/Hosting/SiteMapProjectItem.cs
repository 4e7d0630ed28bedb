namespace Telerik.Cms.Hosting
{
	using System.IO;
	using System.Web.UI.Design;

	/// <summary>
	/// Basic implementation of IContentProjectItem just so that all URLRewriteProjectItem instances point here.
	/// </summary>
	public class SiteMapProjectItem : IProjectItem, IDocumentProjectItem
	{
		/// <summary>
		/// Return empty string since the url given to UpdateUrl() may be relative.
		/// This has to be done nicer.
		/// </summary>
		public string AppRelativeUrl
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		public string Name
		{
			// The name is fixed and does not depend on any URL.
			get { return "SiteMapDataSource"; }
		}

		/// <summary>
		/// Returns the parent of this project item. Always null.
		/// </summary>
		public IProjectItem Parent
		{
			// The item always sits at the top level.
			get { return null; }
		}

		/// <summary>
		/// Returns empty string representing the path to the parent folder of this item on disk.
		/// </summary>
		public string PhysicalPath
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Does nothing and returns null.
		/// </summary>
		/// <returns></returns>
		public Stream GetContents()
		{
			// Callers receive null instead of a stream and must check for it.
			return null;
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		public void Open()
		{ }
	}
}
