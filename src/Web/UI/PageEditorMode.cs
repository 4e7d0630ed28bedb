/*
 * Names the page editor modes: none, root, select, new and add version.
 */
namespace Telerik.Cms.Web.UI
{
	public enum PageEditorMode
	{
		None,
        Root,
        Select,
        New,
        AddVersion
	}
}
