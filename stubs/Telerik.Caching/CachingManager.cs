// Stand-in for the Telerik.Caching library: the manager of the cache providers.
// Providers are configured in <telerik><framework><caching> (see Telerik.Framework.FrameworkSection);
// without that, one CacheProvider named "Default" with its default settings is used.
using System.Configuration;
using System.Web.Caching;
using Telerik.Framework;

namespace Telerik.Caching
{
	/// <summary>Stores items in a cache through the selected cache provider.</summary>
	public class CachingManager : ManagerBase<CacheProvider>
	{
		public CachingManager()
			: this(string.Empty)
		{
		}

		public CachingManager(string providerName)
			: base(providerName)
		{
		}

		public override string DefaultProvider
		{
			get
			{
				FrameworkSection section = FrameworkSection.Current;
				return section != null ? section.Caching.DefaultProvider : "Default";
			}
		}

		public override string ModuleName
		{
			get { return "Caching"; }
		}

		protected override ProviderSettingsCollection ProvidersSettings
		{
			get
			{
				FrameworkSection section = FrameworkSection.Current;
				if (section != null && section.Caching.Providers.Count > 0)
					return section.Caching.Providers;
				ProviderSettingsCollection providers = new ProviderSettingsCollection();
				providers.Add(new ProviderSettings("Default", typeof(CacheProvider).AssemblyQualifiedName));
				return providers;
			}
		}

		/// <summary>New settings holding the provider's defaults.</summary>
		public ICacheSettings CreateCacheSettings()
		{
			return this.Provider.CreateCacheSettings();
		}

		/// <summary>Stores item under key until settings (or the provider's defaults) expire it or dependency changes.</summary>
		public void Insert(string key, object item, CacheDependency dependency, ICacheSettings settings)
		{
			this.Provider.Insert(key, item, dependency, settings);
		}

		internal object Get(string key)
		{
			return this.Provider.Get(key);
		}
	}
}
