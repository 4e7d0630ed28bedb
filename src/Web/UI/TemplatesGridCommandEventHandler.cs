/*
 * Declares the handler for templates grid commands, taking the sender and TemplatesGridEventArgs.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    public delegate void TemplatesGridCommandEventHandler(object sender, TemplatesGridEventArgs e);
}
