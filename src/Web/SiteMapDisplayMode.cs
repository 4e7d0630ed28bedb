/*
 * Chooses whether a site map shows only navigable pages or all of them.
 */
namespace Telerik.Cms.Web
{
    public enum SiteMapDisplayMode
    {
        NavigableOnly,
        All
    }
}
