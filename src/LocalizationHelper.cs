/*
 * Maps a page's language ID to a culture, using the localization manager's default culture when
 * the page carries the invariant culture's LCID.
 */
using System.Globalization;
namespace Telerik.Cms
{
	#region Using Directives

    using Localization;
	#endregion

	internal class LocalizationHelper
	{
		#region Methods
		static internal CultureInfo GetPageCulture(IPageContent page)
		{
			CultureInfo pageCulture;
			if (page.LangID == CultureInfo.InvariantCulture.LCID)
			{
                pageCulture = LocalizationManager.DefaultCulture;
            }
			else
			{
				pageCulture = CultureInfo.GetCultureInfo(page.LangID);
			}
			return pageCulture;

		}
		#endregion
	}
}
