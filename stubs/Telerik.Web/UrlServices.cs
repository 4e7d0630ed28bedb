// Stand-in for the Telerik.Web library: the registry of named URL services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;

namespace Telerik.Web
{
	/// <summary>A service that adds, reads and removes the language part of URLs and carries external events.</summary>
	public interface IUrlService
	{
		string ResolveLanguageUrl(string url);
		string ResolveLanguageUrl(string url, CultureInfo culture);
		string UnresolveLanguageUrl(string url);
		string UnresolveLanguageUrl(string url, out string languageCode);
		bool SetCurrentCulture(HttpContext context, bool rewritePath);
		void SubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler);
		void UnsubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler);
	}

	/// <summary>The data of an external event.</summary>
	public class ExternalEventArgs : EventArgs
	{
		public ExternalEventArgs(object data)
		{
			Data = data;
		}

		public object Data { get; private set; }
	}

	/// <summary>URL services registered by name for the life of the application.</summary>
	public static class UrlServices
	{
		private static readonly Dictionary<string, IUrlService> services = new Dictionary<string, IUrlService>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Registers the service under the name, replacing any earlier one.</summary>
		public static void RegisterService(string name, IUrlService service)
		{
			lock (services)
				services[name] = service;
		}

		/// <summary>The service registered under the name, or null.</summary>
		public static IUrlService GetService(string name)
		{
			IUrlService service;
			lock (services)
				services.TryGetValue(name, out service);
			return service;
		}

		/// <summary>The service registered as "LanguageService", or null.</summary>
		public static IUrlService GetLanguageService()
		{
			return GetService("LanguageService");
		}
	}
}
