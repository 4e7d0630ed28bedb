namespace Telerik.Cms.Web
{
    /// <summary>
    /// Names the engine's pages use.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// A validation group that no validator has, so validating it only marks a page as
        /// validated (see CmsPageBase.Validate).
        /// </summary>
        public const string UniqueKeyFormat = "__cms_{0}_{1}";
    }
}
