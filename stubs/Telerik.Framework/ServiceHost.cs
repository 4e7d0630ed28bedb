// Stand-in for the Telerik framework library: the host of the site's services.
// The services are listed in <telerik><framework><services> (see FrameworkSection):
//   <services><add name="search" type="Ns.SearchModule, Asm"/></services>
// Each type must implement IWebModule and have a public parameterless constructor.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Framework
{
	/// <summary>Creates the configured service modules and keeps them.</summary>
	public static class ServiceHost
	{
		private static readonly object sync = new object();
		private static IList<IWebModule> services;

		/// <summary>Creates the configured service modules, once.</summary>
		public static void Initialize()
		{
			lock (sync)
			{
				if (services == null)
					services = new ReadOnlyCollection<IWebModule>(FrameworkSection.CreateAll<IWebModule>(s => s.Services));
			}
		}

		/// <summary>The service modules, in configured order.</summary>
		public static IList<IWebModule> GetServiceModules()
		{
			Initialize();
			return services;
		}
	}
}
