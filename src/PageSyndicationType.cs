namespace Telerik.Cms
{
	/// <summary>
	/// What a page feed item carries. The settings list offers the values by position.
	/// </summary>
	public enum PageSyndicationType
	{
		/// <summary>The rendered page content.</summary>
		Content,
		/// <summary>The title and the link only.</summary>
		LinkOnly,
		/// <summary>The title and the page description.</summary>
		PageDescription,
		/// <summary>The title and the page name.</summary>
		PageOnly
	}
}
