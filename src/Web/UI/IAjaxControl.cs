namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Marks a control that the page editor shows live instead of by its design-time HTML.
    /// </summary>
    public interface IAjaxControl
    {
    }
}
