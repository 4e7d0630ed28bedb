// Stand-in for the Telerik.Caching library: a cache kept in the ASP.NET application cache.
// Attributes: duration (seconds, default 60) and slidingExpiration (default false), the settings
// of items inserted without their own.
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web;
using System.Web.Caching;

namespace Telerik.Caching
{
	/// <summary>Keeps items in HttpRuntime.Cache under keys prefixed with the provider name.</summary>
	public class CacheProvider : ProviderBase
	{
		private int duration = 60;
		private bool slidingExpiration;

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);
			if (config == null)
				return;
			if (!string.IsNullOrEmpty(config["duration"]))
				this.duration = int.Parse(config["duration"]);
			if (!string.IsNullOrEmpty(config["slidingExpiration"]))
				this.slidingExpiration = bool.Parse(config["slidingExpiration"]);
		}

		/// <summary>New settings holding the provider's defaults.</summary>
		public virtual ICacheSettings CreateCacheSettings()
		{
			return new CacheSettings(this.duration, this.slidingExpiration);
		}

		/// <summary>Stores item until settings expire it or dependency changes.</summary>
		public virtual void Insert(string key, object item, CacheDependency dependency, ICacheSettings settings)
		{
			if (settings == null)
				settings = this.CreateCacheSettings();
			TimeSpan span = TimeSpan.FromSeconds(settings.Duration);
			if (settings.SlidingExpiration)
				HttpRuntime.Cache.Insert(this.GetKey(key), item, dependency, Cache.NoAbsoluteExpiration, span);
			else
				HttpRuntime.Cache.Insert(this.GetKey(key), item, dependency, DateTime.UtcNow.Add(span), Cache.NoSlidingExpiration);
		}

		/// <summary>The item stored under key, or null.</summary>
		public virtual object Get(string key)
		{
			return HttpRuntime.Cache.Get(this.GetKey(key));
		}

		private string GetKey(string key)
		{
			return this.Name + ":" + key;
		}

		[Serializable]
		private sealed class CacheSettings : ICacheSettings
		{
			public CacheSettings(int duration, bool slidingExpiration)
			{
				this.Duration = duration;
				this.SlidingExpiration = slidingExpiration;
			}

			public int Duration { get; set; }

			public bool SlidingExpiration { get; set; }
		}
	}
}
