// Stand-in for the Telerik framework library: the site's modules.
// The modules are listed in <telerik><framework><modules> (see Telerik.Framework.FrameworkSection):
//   <modules><add name="news" type="Ns.NewsModule, Asm"/></modules>
// Each type must implement IWebModule and have a public parameterless constructor.
using System.Collections.Generic;
using Telerik.Framework;

namespace Telerik
{
	/// <summary>Creates the configured modules and keeps them.</summary>
	public static class ModuleManager
	{
		private static readonly object sync = new object();
		private static IDictionary<string, IWebModule> webModules;

		/// <summary>The modules by lower-case name; loads them when not loaded yet.</summary>
		public static IDictionary<string, IWebModule> WebModules
		{
			get
			{
				LoadModules(false);
				return webModules;
			}
		}

		/// <summary>Creates the configured modules, unless they are loaded and reload is false.</summary>
		public static void LoadModules(bool reload)
		{
			lock (sync)
			{
				if (webModules != null && !reload)
					return;
				Dictionary<string, IWebModule> result = new Dictionary<string, IWebModule>();
				foreach (IWebModule module in FrameworkSection.CreateAll<IWebModule>(s => s.Modules))
					result.Add(module.Name.ToLower(), module);
				webModules = result;
			}
		}
	}
}
