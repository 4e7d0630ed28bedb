namespace Telerik.Cms
{
	/// <summary>
	/// The kind of a page node. The int values are stored, so their order stays fixed.
	/// </summary>
	public enum CmsPageType
	{
		/// <summary>A page with its own content.</summary>
		ContentPage = 0,
		/// <summary>A node that redirects to an external address.</summary>
		ExternalUrl = 1,
		/// <summary>A node that groups child pages and redirects to the first of them.</summary>
		Group = 2,
		/// <summary>A page template.</summary>
		Template = 3
	}
}
