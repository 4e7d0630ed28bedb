/*
 * Declares the handler for property-changed events, taking a source and PropertyChangedEventArgs.
 */
namespace Telerik.Cms.Web.UI
{
    public delegate void PropertyChangedEventHandler(object source, PropertyChangedEventArgs e);
}
