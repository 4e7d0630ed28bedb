/*
 * Names four cache modes: none, ASP.NET, in memory and in database.
 */
namespace Telerik.Cms.Configuration
{
    public enum CacheMode
    {
        None,
        AspNet,
        InMemory,
        InDatabase
    }
}
