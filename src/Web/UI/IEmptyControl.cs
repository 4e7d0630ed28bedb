namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// A control that can be empty; the page editor then shows its message instead of a preview.
    /// </summary>
    public interface IEmptyControl
    {
        bool IsEmpty { get; }

        /// <summary>
        /// Returns the text shown in the page editor while the control is empty.
        /// </summary>
        string SetEmptyControlDefaultMessage();
    }
}
