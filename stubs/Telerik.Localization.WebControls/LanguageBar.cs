// Stand-in for the Telerik.Localization library: the owner of the language bar client script.
using System.Web.UI;

[assembly: WebResource("Telerik.Localization.Resources.LanguageBar.js", "text/javascript")]

namespace Telerik.Localization.WebControls
{
	/// <summary>
	/// Owner of the embedded script "Telerik.Localization.Resources.LanguageBar.js", whose
	/// LanguageBar.Create turns the items of a <see cref="LanguageList"/> into postback links.
	/// </summary>
	public class LanguageBar : Control
	{
	}
}
