// Stand-in for the Telerik.Caching library: the cache of rendered pages, looked up by URL.
using System;
using System.Collections.Generic;

namespace Telerik.Caching
{
	/// <summary>
	/// Finds rendered responses (CachedItem) in the caches that pages were stored in. It is
	/// enabled once a cache has been registered.
	/// </summary>
	public static class OutputCache
	{
		private static readonly List<CachingManager> caches = new List<CachingManager>();

		/// <summary>Whether any cache holds rendered pages.</summary>
		public static bool Enabled
		{
			get
			{
				lock (caches)
					return caches.Count > 0;
			}
		}

		/// <summary>Adds a cache that rendered pages are stored in (once per provider).</summary>
		public static void RegisterCache(CachingManager cache)
		{
			lock (caches)
			{
				if (!caches.Exists(c => c.Provider == cache.Provider))
					caches.Add(cache);
			}
		}

		/// <summary>Whether a request with this extension (".aspx" or none) may be served from the cache.</summary>
		public static bool ValidateExtension(string extension)
		{
			return string.IsNullOrEmpty(extension) || string.Equals(extension, ".aspx", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The rendered response stored under key (the lower-case raw URL), or null.</summary>
		public static CachedItem Get(string key)
		{
			CachingManager[] list;
			lock (caches)
				list = caches.ToArray();
			foreach (CachingManager cache in list)
			{
				CachedItem item = cache.Get(key) as CachedItem;
				if (item != null)
					return item;
			}
			return null;
		}
	}
}
