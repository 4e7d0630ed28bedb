/*
 * Names three SSL redirection settings: None, ToHttpsOnly and Both.
 */
namespace Telerik.Cms.Configuration
{
    public enum SslRedirection
    {
        None,
        ToHttpsOnly,
        Both
    }
}
