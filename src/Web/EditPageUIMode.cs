namespace Telerik.Cms.Web
{
    /// <summary>
    /// Names two page-editing UI modes, classic and overlay.
    /// </summary>
    public enum EditPageUIMode
    {
        Classic,
        Overlay
    }        
}
