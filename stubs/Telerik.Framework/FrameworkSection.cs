// Stand-in for the Telerik framework library: its configuration section, <telerik><framework>.
//   <configSections><sectionGroup name="telerik">
//     <section name="framework" type="Telerik.Framework.FrameworkSection, Telerik.Stubs" requirePermission="false"/>
//   </sectionGroup></configSections>
//   <telerik><framework>
//     <modules><add name="news" type="Ns.NewsModule, Asm"/></modules>        IWebModule, for ModuleManager
//     <services><add name="search" type="Ns.SearchModule, Asm"/></services>  IWebModule, for ServiceHost
//     <tools><add name="export" type="Telerik.Cms.Tools.SiteExporter, Telerik.Cms"/></tools>  ITool, for ToolsManager
//     <caching defaultProvider="Default"><providers>                         for CachingManager
//       <add name="Default" type="Telerik.Caching.CacheProvider, Telerik.Stubs" duration="60" slidingExpiration="false"/>
//     </providers></caching>
//   </framework></telerik>
// Every part may be left out; without <caching> one CacheProvider named "Default" is used.
using System;
using System.Collections.Generic;
using System.Configuration;
using Telerik.Utilities;

namespace Telerik.Framework
{
	/// <summary>The framework section: modules, services, tools and cache providers.</summary>
	public sealed class FrameworkSection : ConfigurationSection
	{
		/// <summary>The section of the current configuration, or null when there is none.</summary>
		public static FrameworkSection Current
		{
			get { return ConfigurationManager.GetSection("telerik/framework") as FrameworkSection; }
		}

		[ConfigurationProperty("modules")]
		public ProviderSettingsCollection Modules
		{
			get { return (ProviderSettingsCollection)this["modules"]; }
		}

		[ConfigurationProperty("services")]
		public ProviderSettingsCollection Services
		{
			get { return (ProviderSettingsCollection)this["services"]; }
		}

		[ConfigurationProperty("tools")]
		public ProviderSettingsCollection Tools
		{
			get { return (ProviderSettingsCollection)this["tools"]; }
		}

		[ConfigurationProperty("caching")]
		public CachingElement Caching
		{
			get { return (CachingElement)this["caching"]; }
		}

		/// <summary>
		/// Creates an instance of each type listed in the chosen part of the section, in order.
		/// </summary>
		internal static List<T> CreateAll<T>(Func<FrameworkSection, ProviderSettingsCollection> part)
		{
			List<T> result = new List<T>();
			FrameworkSection section = Current;
			if (section == null)
				return result;
			foreach (ProviderSettings item in part(section))
			{
				Type type = TypeResolutionService.ResolveType(item.Type, true);
				if (!typeof(T).IsAssignableFrom(type))
					throw new ConfigurationErrorsException(string.Format("'{0}' does not implement {1}.", item.Type, typeof(T).FullName),
						item.ElementInformation.Source, item.ElementInformation.LineNumber);
				result.Add((T)Activator.CreateInstance(type));
			}
			return result;
		}

		/// <summary>The cache providers.</summary>
		public sealed class CachingElement : ConfigurationElement
		{
			[ConfigurationProperty("defaultProvider", DefaultValue = "Default")]
			public string DefaultProvider
			{
				get { return (string)this["defaultProvider"]; }
			}

			[ConfigurationProperty("providers")]
			public ProviderSettingsCollection Providers
			{
				get { return (ProviderSettingsCollection)this["providers"]; }
			}
		}
	}
}
