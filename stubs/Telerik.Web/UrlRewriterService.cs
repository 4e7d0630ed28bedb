// Stand-in for the Telerik.Web library: services that map the extra segments of a page URL to content.
using System;
using System.Collections.Generic;
using System.Web;

namespace Telerik.Web
{
	/// <summary>Recognises the part of a URL after a page's own path.</summary>
	public interface IUrlRewriterService
	{
		/// <summary>The data for the URL part, or null when the service does not recognise it.</summary>
		IUrlRewriteData GetUrlData(string url);
	}

	/// <summary>What a rewriter service found for a URL.</summary>
	public interface IUrlRewriteData
	{
		string Key { get; }
		string ProviderName { get; }
		SiteMapNode BuildSiteMap(SiteMapProvider provider);
	}

	public static class UrlRewriterService
	{
		private static readonly Dictionary<Type, IUrlRewriterService> services = new Dictionary<Type, IUrlRewriterService>();

		/// <summary>The one instance of the service type, made on first use.</summary>
		public static IUrlRewriterService GetService(Type serviceType)
		{
			lock (services)
			{
				IUrlRewriterService service;
				if (!services.TryGetValue(serviceType, out service))
				{
					service = (IUrlRewriterService)Activator.CreateInstance(serviceType);
					services.Add(serviceType, service);
				}
				return service;
			}
		}
	}
}
