// Stand-in for the Telerik utilities library: finds types by name.
using System;
using System.Web.Compilation;
using System.Web.Hosting;

namespace Telerik.Utilities
{
	/// <summary>Finds types by name; in a web application also in App_Code and bin.</summary>
	public static class TypeResolutionService
	{
		/// <summary>The named type; throws when it cannot be found.</summary>
		public static Type ResolveType(string typeName)
		{
			return ResolveType(typeName, true);
		}

		/// <summary>The named type, or null when it cannot be found and throwOnError is false.</summary>
		public static Type ResolveType(string typeName, bool throwOnError)
		{
			// Mono's BuildManager finds no assembly-qualified name, so the loaded assemblies come first.
			Type type = Type.GetType(typeName, false, true);
			if (type == null && HostingEnvironment.IsHosted)
				return BuildManager.GetType(typeName, throwOnError, true);
			return type ?? Type.GetType(typeName, throwOnError, true);
		}
	}
}
