/*
 * Names four modes a CMS page can be in: live, preview, edit and admin.
 */
namespace Telerik.Cms.Web
{
    public enum CmsPageMode
    {
        Live, Preview, Edit, Admin
    }
}
