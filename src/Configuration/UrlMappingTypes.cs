/*
 * Names three URL mapping kinds: none, by domain, or custom.
 */
namespace Telerik.Cms.Configuration
{
    public enum UrlMappingTypes
    {
        None,
        Domain,
        Custom
    }
}
