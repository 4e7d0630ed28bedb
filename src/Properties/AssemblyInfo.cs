using System.Reflection;
using System.Runtime.CompilerServices;
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.pages.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.SiteMapPanel.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Web.UI.Resources.common.js", "text/javascript")]

[assembly: AssemblyTitle("Telerik.Cms")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.pagehistory.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.managePagesGrid.js", "text/javascript")]
[assembly: AssemblyVersion("3.0.0.0")]
[assembly: InternalsVisibleTo("Telerik.Cms.Tests")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.Rss.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.toolbox.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.controldesigner.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.ctrlUpl.js", "text/javascript")]
