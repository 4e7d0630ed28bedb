using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Telerik.Cms")]
[assembly: AssemblyVersion("3.0.0.0")]
[assembly: InternalsVisibleTo("Telerik.Cms.Tests")]
[assembly: System.Web.UI.WebResource("Telerik.Cms.Resources.Rss.js", "text/javascript")]
