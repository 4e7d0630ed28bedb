/*
 * Declares two handler delegates for the pages data source, one taking PagesDataSourceEventArgs
 * and one taking PagesDataSourceStatusEventArgs.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Workflow;

namespace Telerik.Cms.Web.UI
{
    public delegate void PagesDataSourceObjectEventHandler(object sender, PagesDataSourceEventArgs e);

    public delegate void PagesDataSourceStatusEventHandler(object sender, PagesDataSourceStatusEventArgs e);
}
