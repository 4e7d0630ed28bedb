/*
 * Supplies a source page and exposes a CmsManager.
 */
using Telerik.Cms;

namespace Telerik.Cms.Web.UI
{
	public interface IPageSourceContainer
	{
        Telerik.Cms.IPage GetSourcePage();
        
        Telerik.Cms.CmsManager	Manager
		{
			get;
		}
	}
}
