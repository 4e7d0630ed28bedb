namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// The kind of a message shown by a <see cref="MessageControl"/>.
    /// </summary>
    public enum MessageMode
    {
        None,
        Info,
        Success,
        Error
    }
}
