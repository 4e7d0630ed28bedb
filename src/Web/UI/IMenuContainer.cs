/*
 * Reports the selected menu item text, sets the container class and selects an item.
 */
namespace Telerik.Cms.Web.UI
{
	public interface IMenuContainer
	{
		string SelectedMenuItemText { get;	}
		void   SetContainerClass(string value);		
        void   SelectMenuItem(string value);
	}
}
