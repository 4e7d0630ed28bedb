// Stand-in for the Telerik RSS framework: the channel service. Channels are named in config with
// their provider type, the settings controls of the admin panel, and the provider's first settings:
//   <configSections><sectionGroup name="telerik">
//     <section name="rss" type="Telerik.Framework.Rss.RssSection, Telerik.Stubs" requirePermission="false"/>
//   </sectionGroup></configSections>
//   <telerik><rss><channels>
//     <add name="pages" type="Telerik.Cms.Web.RssChannelProvider, Telerik.Cms"
//          settingsControl="Telerik.Cms.Web.UI.RssSettingsControl, Telerik.Cms"
//          viewControl="Telerik.Cms.Web.UI.RssViewSettingsControl, Telerik.Cms"
//          ItemCount="10" SyndicationType="PageOnly" SelectedPages=""/>
//   </channels></rss></telerik>
// A channel "pages" is read at ~/pages.rss (RssHandler). Settings saved from the admin panel
// (RssModule) are kept in ~/App_Data/Rss.xml.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Xml;
using Telerik.Caching;
using Telerik.Rss;
using Telerik.Security;
using Telerik.Utilities;

namespace Telerik.Framework.Rss
{
	/// <summary>The section <telerik><rss>: the channels.</summary>
	public sealed class RssSection : ConfigurationSection
	{
		public static RssSection Current
		{
			get { return (RssSection)ConfigurationManager.GetSection("telerik/rss"); }
		}

		[ConfigurationProperty("channels")]
		public ProviderSettingsCollection Channels
		{
			get { return (ProviderSettingsCollection)this["channels"]; }
		}
	}

	/// <summary>
	/// Creates each channel's provider by type, hands it the channel's settings, and builds the RSS
	/// 2.0 feed from its items, cached until one of the provider's dependencies changes.
	/// </summary>
	public static class RssChannels
	{
		private static readonly string[] hostKeys = { "settingsControl", "viewControl" };
		private static readonly Dictionary<string, IRssProvider> providers = new Dictionary<string, IRssProvider>(StringComparer.OrdinalIgnoreCase);

		private static string File
		{
			get { return AppData.MapPath("Rss.xml"); }
		}

		/// <summary>The channel's entry in config, or null.</summary>
		public static ProviderSettings Config(string channel)
		{
			RssSection section = RssSection.Current;
			return section == null || string.IsNullOrEmpty(channel) ? null : section.Channels[channel];
		}

		/// <summary>The channel's saved settings, or else those in config.</summary>
		public static IDictionary<string, string> GetSettings(string channel)
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			XmlNodeList saved = AppData.Load(File, "rss").DocumentElement.SelectNodes("channel[@name='" + channel.Replace("'", "") + "']/setting");
			if (saved.Count > 0)
				foreach (XmlElement setting in saved)
					settings[setting.GetAttribute("key")] = setting.GetAttribute("value");
			else
				foreach (string key in Config(channel).Parameters)
					if (Array.IndexOf(hostKeys, key) < 0)
						settings[key] = Config(channel).Parameters[key];
			return settings;
		}

		/// <summary>Keeps the channel's settings; its provider and feed are made anew.</summary>
		public static void SaveSettings(string channel, IDictionary<string, string> settings)
		{
			lock (providers)
			{
				XmlDocument doc = AppData.Load(File, "rss");
				XmlNode old = doc.DocumentElement.SelectSingleNode("channel[@name='" + channel.Replace("'", "") + "']");
				if (old != null)
					doc.DocumentElement.RemoveChild(old);
				XmlElement e = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("channel"));
				e.SetAttribute("name", channel);
				foreach (KeyValuePair<string, string> setting in settings)
				{
					XmlElement s = (XmlElement)e.AppendChild(doc.CreateElement("setting"));
					s.SetAttribute("key", setting.Key);
					s.SetAttribute("value", setting.Value ?? string.Empty);
				}
				AppData.Save(doc, File);
				providers.Remove(channel);
				List<string> keys = new List<string>();
				foreach (System.Collections.DictionaryEntry item in HttpRuntime.Cache)
					if (((string)item.Key).StartsWith(CacheKey(channel, string.Empty), StringComparison.OrdinalIgnoreCase))
						keys.Add((string)item.Key);
				foreach (string key in keys)
					HttpRuntime.Cache.Remove(key);
			}
		}

		public static IRssProvider GetProvider(string channel)
		{
			lock (providers)
			{
				IRssProvider provider;
				if (!providers.TryGetValue(channel, out provider))
				{
					provider = (IRssProvider)Activator.CreateInstance(TypeResolutionService.ResolveType(Config(channel).Type, true));
					provider.Initialize(GetSettings(channel));
					providers[channel] = provider;
				}
				return provider;
			}
		}

		private static string CacheKey(string channel, string query)
		{
			return "rss:" + channel.ToLowerInvariant() + "?" + query;
		}

		/// <summary>The channel's feed for the current request's query.</summary>
		public static string GetFeed(string channel, HttpContext context)
		{
			string key = CacheKey(channel, context.Request.QueryString.ToString());
			string feed = (string)HttpRuntime.Cache[key];
			if (feed != null)
				return feed;
			IRssProvider provider = GetProvider(channel);
			StringBuilder text = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
			using (XmlWriter xml = XmlWriter.Create(new StringWriter(text), new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
			{
				xml.WriteStartElement("rss");
				xml.WriteAttributeString("version", "2.0");
				xml.WriteStartElement("channel");
				xml.WriteElementString("title", provider.Name);
				xml.WriteElementString("link", new Uri(context.Request.Url, VirtualPathUtility.ToAbsolute("~/")).AbsoluteUri);
				xml.WriteElementString("description", provider.Description);
				foreach (RssItem item in provider.GetRssItems(context.Request.QueryString))
				{
					xml.WriteStartElement("item");
					xml.WriteElementString("title", item.Title);
					if (item.Link != null)
						xml.WriteElementString("link", item.Link.AbsoluteUri);
					if (item.Description != null)
						xml.WriteElementString("description", item.Description);
					if (item.Guid != null)
					{
						xml.WriteStartElement("guid");
						if (item.Guid.IsPermaLink != DBBool.Null)
							xml.WriteAttributeString("isPermaLink", item.Guid.IsPermaLink == DBBool.True ? "true" : "false");
						xml.WriteString(item.Guid.Value);
						xml.WriteEndElement();
					}
					if (item.PubDate != DateTime.MinValue)
						xml.WriteElementString("pubDate", item.PubDate.ToUniversalTime().ToString("r"));
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
				xml.WriteEndElement();
			}
			feed = text.ToString();
			ICacheableObject cacheable = provider as ICacheableObject;
			AggregateCacheDependency dependency = null;
			if (cacheable != null)
			{
				dependency = new AggregateCacheDependency();
				dependency.Add(cacheable.GetDependencies());
			}
			HttpRuntime.Cache.Insert(key, feed, dependency);
			return feed;
		}
	}

	/// <summary>
	/// Answers GET of a channel's URL (~/name.rss) with its feed; registered in web.config:
	/// <system.web><httpHandlers><add verb="GET" path="*.rss" type="Telerik.Framework.Rss.RssHandler, Telerik.Stubs"/>.
	/// </summary>
	public class RssHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string channel = Path.GetFileNameWithoutExtension(context.Request.FilePath);
			if (RssChannels.Config(channel) == null)
				throw new HttpException(404, "No RSS channel '" + channel + "'.");
			context.Response.ContentType = "application/rss+xml";
			context.Response.ContentEncoding = Encoding.UTF8;
			context.Response.Write(RssChannels.GetFeed(channel, context));
		}
	}
}
