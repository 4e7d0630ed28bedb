/*
 * Declares the New, Published and Archived page statuses and two variable keys.
 */
namespace Telerik.Cms
{
    public enum PageStatus
    {
        New,
        Published,
        Archived
    }

    public enum Variables
    {
        HomePageID,
        SecurityRootID
    }
}
