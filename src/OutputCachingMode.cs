namespace Telerik.Cms
{
    /// <summary>
    /// Specifies the system wide caching behavior of the CMS. If set to <seealso cref="Provider"/> then the caching
    /// behavior will be set by the exposed caching providers. If set to <seealso cref="None"/> then no output caching
    /// will be performed. If set to <seealso cref="AspNet"/> then pages will be cached by the built-in ASP.NET
    /// output caching mechanism.
    /// </summary>
    public enum OutputCachingMode
    {
        /// <summary>
        /// The built-in ASP.NET output caching option is AspNet.
        /// </summary>
        Provider,
        None,
        AspNet
    }
}
