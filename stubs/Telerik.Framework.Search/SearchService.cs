// Stand-in for the Telerik search library: the indexing service that hosts one search client.
// The client is named on the search module's entry in <telerik><framework><modules>; the entry's
// other attributes are the client's first settings (see SearchModule):
//   <add name="Search" type="Telerik.Framework.Search.SearchModule, Telerik.Stubs"
//        client="Telerik.Cms.Search.PageIndexProvider, Telerik.Cms"
//        settingsControl="Telerik.Cms.Web.UI.PageIndexSettings, Telerik.Cms"
//        viewControl="Telerik.Cms.Web.UI.SearchViewControl, Telerik.Cms"
//        IndexNonPublicPages="False" FireIndexEventOnPagePublished="False" StartingNodeUrl=""/>
// Settings saved from the admin panel and the index (words of each indexed URL) are kept in
// ~/App_Data/Search.xml.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Telerik.Security;
using Telerik.Utilities;

namespace Telerik.Framework.Search
{
	/// <summary>
	/// Creates the configured client, hands it its settings, indexes what a full run returns
	/// (GetContentToIndex, GetUrlsToIndex) and what the client's Index event pushes, and answers
	/// word queries with the URLs that hold the word.
	/// </summary>
	public static class SearchService
	{
		private static readonly string[] hostKeys = { "client", "settingsControl", "viewControl" };
		private static readonly object sync = new object();
		private static IIndexingServiceClient client;
		private static Dictionary<string, string> settings;
		private static Dictionary<string, Entry> index;

		private class Entry
		{
			public Guid ItemID;
			public HashSet<string> Words;
		}

		/// <summary>The search module's entry in the framework section, or null.</summary>
		public static ProviderSettings Config
		{
			get
			{
				FrameworkSection section = FrameworkSection.Current;
				return section == null ? null : section.Modules[SearchModule.ModuleName];
			}
		}

		private static string File
		{
			get { return AppData.MapPath("Search.xml"); }
		}

		/// <summary>Loads the settings and the index and creates the client, once.</summary>
		public static void Start()
		{
			lock (sync)
			{
				if (client != null)
					return;
				XmlDocument doc = AppData.Load(File, "search");
				index = new Dictionary<string, Entry>();
				foreach (XmlElement page in doc.DocumentElement.SelectNodes("page"))
					index[page.GetAttribute("url")] = new Entry { ItemID = new Guid(page.GetAttribute("id")), Words = new HashSet<string>(page.InnerText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) };
				settings = new Dictionary<string, string>();
				XmlNodeList saved = doc.DocumentElement.SelectNodes("setting");
				if (saved.Count > 0)
					foreach (XmlElement setting in saved)
						settings[setting.GetAttribute("key")] = setting.GetAttribute("value");
				else
					foreach (string key in Config.Parameters)
						if (Array.IndexOf(hostKeys, key) < 0)
							settings[key] = Config.Parameters[key];
				CreateClient();
			}
		}

		/// <summary>The client's settings; a copy.</summary>
		public static IDictionary<string, string> Settings
		{
			get
			{
				Start();
				lock (sync)
					return new Dictionary<string, string>(settings);
			}
		}

		/// <summary>Keeps the settings and hands them to a new client.</summary>
		public static void SaveSettings(IDictionary<string, string> newSettings)
		{
			Start();
			lock (sync)
			{
				settings = new Dictionary<string, string>(newSettings);
				CreateClient();
				Save();
			}
		}

		private static void CreateClient()
		{
			if (client != null)
			{
				client.Index -= Client_Index;
				IIndexingServiceClientExtended extended = client as IIndexingServiceClientExtended;
				if (extended != null)
					extended.DisposeResources();
			}
			client = (IIndexingServiceClient)Activator.CreateInstance(TypeResolutionService.ResolveType(Config.Parameters["client"], true));
			client.Initialize(new Dictionary<string, string>(settings));
			client.Index += Client_Index;
		}

		/// <summary>
		/// Indexes everything the client returns, in place of the old index. Needs the current
		/// request, which the client's items render through.
		/// </summary>
		public static void FullRun()
		{
			Start();
			IIndexingServiceClient current;
			lock (sync)
				current = client;
			Dictionary<string, Entry> fresh = new Dictionary<string, Entry>();
			foreach (IIndexerInfo item in current.GetContentToIndex())
				fresh[Key(item.Culture, item.Path)] = Read(item);
			foreach (string url in current.GetUrlsToIndex())
				fresh[Resolve(url)] = Crawl(url);
			lock (sync)
			{
				index = fresh;
				Save();
			}
		}

		/// <summary>The indexed URLs that hold the word, in order.</summary>
		public static IList<string> Query(string word)
		{
			Start();
			word = (word ?? string.Empty).Trim().ToLowerInvariant();
			lock (sync)
				return index.Where(e => e.Value.Words.Contains(word)).Select(e => e.Key).OrderBy(k => k, StringComparer.Ordinal).ToList();
		}

		/// <summary>The indexed URLs with their numbers of distinct words, in order.</summary>
		public static IList<KeyValuePair<string, int>> Entries
		{
			get
			{
				Start();
				lock (sync)
					return index.OrderBy(e => e.Key, StringComparer.Ordinal).Select(e => new KeyValuePair<string, int>(e.Key, e.Value.Words.Count)).ToList();
			}
		}

		private static void Client_Index(object sender, IndexEventArgs e)
		{
			Dictionary<string, Entry> added = new Dictionary<string, Entry>();
			if (e.Items != null)
				foreach (IIndexerInfo item in e.Items)
					added[Key(item.Culture, item.Path)] = Read(item);
			else if (e.Command == null && e.Urls != null)
				foreach (string url in e.Urls)
					added[Resolve(url)] = Crawl(url);
			lock (sync)
			{
				if (e.Command == "DeleteIndex")
					foreach (string key in index.Where(p => p.Value.ItemID == e.ItemID).Select(p => p.Key).ToList())
						index.Remove(key);
				else if (e.Command == "DeleteIndexByUrls")
					foreach (string url in e.Urls)
					{
						int end = url.StartsWith("{") ? url.IndexOf('}') : -1;
						index.Remove(Key(end < 0 ? null : url.Substring(1, end - 1), url.Substring(end + 1)));
					}
				foreach (KeyValuePair<string, Entry> entry in added)
					index[entry.Key] = entry.Value;
				Save();
			}
		}

		private static Entry Read(IIndexerInfo item)
		{
			byte[] data = item.GetData() ?? new byte[0];
			return new Entry { ItemID = item.ItemID, Words = Words(item.Encoding.GetString(data)) };
		}

		private static Entry Crawl(string url)
		{
			using (WebClient web = new WebClient())
			{
				string absolute = new Uri(HttpContext.Current.Request.Url, Resolve(url)).AbsoluteUri;
				byte[] data = HtmlPageEncodingHelper.GetEncodedDataForHtmlPage(web, web.DownloadData(absolute), Encoding.Unicode, absolute);
				return new Entry { Words = Words(Encoding.Unicode.GetString(data ?? new byte[0])) };
			}
		}

		/// <summary>The lower-case words of the HTML's text, without scripts, styles and tags.</summary>
		private static HashSet<string> Words(string html)
		{
			string text = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
			return new HashSet<string>(Regex.Matches(text, @"\w+").Cast<Match>().Select(m => m.Value.ToLowerInvariant()));
		}

		private static string Resolve(string url)
		{
			return url.StartsWith("~") ? VirtualPathUtility.ToAbsolute(url) : url;
		}

		/// <summary>The URL an item is kept under: its path, after its culture in braces if it has one.</summary>
		private static string Key(string culture, string path)
		{
			return (string.IsNullOrEmpty(culture) ? string.Empty : "{" + culture + "}") + Resolve(path);
		}

		private static void Save()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("search"));
			foreach (KeyValuePair<string, string> setting in settings)
			{
				XmlElement e = (XmlElement)root.AppendChild(doc.CreateElement("setting"));
				e.SetAttribute("key", setting.Key);
				e.SetAttribute("value", setting.Value ?? string.Empty);
			}
			foreach (KeyValuePair<string, Entry> entry in index)
			{
				XmlElement e = (XmlElement)root.AppendChild(doc.CreateElement("page"));
				e.SetAttribute("url", entry.Key);
				e.SetAttribute("id", entry.Value.ItemID.ToString());
				e.InnerText = string.Join(" ", entry.Value.Words);
			}
			AppData.Save(doc, File);
		}
	}
}
