/*
 * Chooses between all pages and filtering by workflow status, fixed at 0 and 1.
 */
namespace Telerik.Cms.Web.UI
{
    public enum PagesFilterType
    {
        All = 0,
        ByWorkflowStatus = 1
    }
}
