// Stand-in for the Telerik.Localization library: how the current language is carried between requests.
namespace Telerik.Localization.Configuration
{
	/// <summary>
	/// How the language of a request is carried. None turns localization off.
	/// </summary>
	public enum PersistenceMode
	{
		/// <summary>Localization is off; every page has only its default language version.</summary>
		None,
		/// <summary>The culture is the first segment of the path, e.g. "/en/about.aspx".</summary>
		QueryString,
		/// <summary>The culture is in the "sflang" query key.</summary>
		Cookie,
		/// <summary>The culture is the last label of the host name.</summary>
		SubdomainMapping,
		/// <summary>Each culture has its own domain (the culture's mapping key).</summary>
		DomainMapping,
		ViewState,
		ApplicationCookie,
		ViewStateAndApplicationCookie
	}
}
