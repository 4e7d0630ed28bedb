// Stand-in for the Telerik framework library: the base of the provider-based managers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Configuration;
using Telerik.Caching;

namespace Telerik
{
	/// <summary>
	/// A manager that works through one of the providers configured for it. The providers are
	/// created once per manager type, from its ProvidersSettings.
	/// </summary>
	public abstract class ManagerBase<T> where T : ProviderBase
	{
		private static readonly Dictionary<Type, Dictionary<string, T>> providersByManager = new Dictionary<Type, Dictionary<string, T>>();
		private readonly Dictionary<string, T> providers;
		private readonly T provider;

		/// <summary>
		/// Selects the provider with the given name; an empty name selects DefaultProvider.
		/// </summary>
		protected ManagerBase(string providerName)
		{
			this.providers = this.LoadProviders();
			if (string.IsNullOrEmpty(providerName))
				providerName = this.DefaultProvider;
			if (providerName == null || !this.providers.TryGetValue(providerName, out this.provider))
				throw new ProviderException(string.Format("No provider named '{0}' is configured for {1}.", providerName, this.ModuleName));
		}

		/// <summary>Raised before a provider carries out a command.</summary>
		public static event EventHandler<ExecutingEventArgs> Executing;

		/// <summary>Raised after a provider has carried out a command.</summary>
		public static event EventHandler<ExecutedEventArgs> Executed;

		/// <summary>The selected provider.</summary>
		public T Provider
		{
			get { return this.provider; }
		}

		/// <summary>The name of the provider used when none is given.</summary>
		public abstract string DefaultProvider { get; }

		/// <summary>The name of the module the manager belongs to.</summary>
		public abstract string ModuleName { get; }

		/// <summary>The configured providers.</summary>
		protected abstract ProviderSettingsCollection ProvidersSettings { get; }

		/// <summary>All providers of this manager, by name.</summary>
		public IDictionary<string, T> GetProviders()
		{
			return new Dictionary<string, T>(this.providers, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>Called once, after the providers of this manager type have been created.</summary>
		protected virtual void OnInitialized()
		{
		}

		protected static void OnExecuting(T provider, ExecutingEventArgs args)
		{
			EventHandler<ExecutingEventArgs> handler = Executing;
			if (handler != null)
				handler(provider, args);
		}

		/// <summary>
		/// Expires the cache dependencies that the command touches, then raises Executed.
		/// </summary>
		protected static void OnExecuted(T provider, ExecutedEventArgs args)
		{
			CacheDependencyHandler.Current.OnExecuted(provider, args);
			EventHandler<ExecutedEventArgs> handler = Executed;
			if (handler != null)
				handler(provider, args);
		}

		private Dictionary<string, T> LoadProviders()
		{
			Type key = this.GetType();
			lock (providersByManager)
			{
				Dictionary<string, T> result;
				if (providersByManager.TryGetValue(key, out result))
					return result;

				result = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
				ProviderSettingsCollection settings = this.ProvidersSettings;
				if (settings != null)
				{
					foreach (ProviderSettings item in settings)
						result.Add(item.Name, (T)ProvidersHelper.InstantiateProvider(item, typeof(T)));
				}
				// Stored before OnInitialized, so that a manager created from there finds them.
				providersByManager[key] = result;
				try
				{
					this.OnInitialized();
				}
				catch
				{
					providersByManager.Remove(key);
					throw;
				}
				return result;
			}
		}
	}
}
