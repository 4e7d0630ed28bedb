// Stand-in for the Telerik framework library: helpers for controls.
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace Telerik.Framework.Web
{
	/// <summary>Helpers for controls.</summary>
	public static class ControlUtils
	{
		/// <summary>
		/// Loads the template in the .ascx file at path (relative to the current page) when the
		/// file exists; otherwise returns a new T.
		/// </summary>
		public static ITemplate GetTemplate<T>(string path) where T : ITemplate, new()
		{
			HttpContext context = HttpContext.Current;
			TemplateControl owner = context != null ? context.Handler as TemplateControl : null;
			if (owner != null && !string.IsNullOrEmpty(path))
			{
				string url = owner.ResolveUrl(path);
				if (HostingEnvironment.VirtualPathProvider.FileExists(url))
					return owner.LoadTemplate(url);
			}
			return new T();
		}
	}
}
