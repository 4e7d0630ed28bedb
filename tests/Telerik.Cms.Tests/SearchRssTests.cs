/*
 * Runs end-to-end tests of search indexing and RSS feeds against a live copy of the site that
 * SiteFixture copies and starts. SearchSite edits that copy before the server starts: pages are
 * indexed on publish, and three extra channels are added. Its static helpers drive the admin
 * screens over HTTP by posting each form back with its hidden fields. PushSite reuses the same
 * preparation and then swaps the indexing client. Each xUnit collection shares one fixture across
 * its test classes, so published titles and saved settings stay in place for later tests on the
 * same server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A site copy with pages indexed when published, three more RSS channels (one naming a page that
	/// does not exist), and the external page pointed at this site so that indexing stays on this machine.
	/// </summary>
	public class SearchSite : SiteFixture
	{
		/// <summary>
		/// Page ids from the test store, passed to Publish; News is also written into the
		/// SelectedPages of the chosen and gone channels.
		/// </summary>
		public const string About = "b8532931-7df3-48d1-b13a-a0d89ef4d4ba", News = "5be8ebfb-609f-46bc-af13-0c2b7e83f0bc";

		public SearchSite() : this(null)
		{
		}

		/// <summary>
		/// Runs inside SiteFixture's constructor after the store is copied and before the server
		/// starts, so every edit is in place for the first request; prepare runs last, so a
		/// subclass such as PushSite can change what these edits leave.
		/// </summary>
		protected SearchSite(Action<string> prepare) : base(root =>
		{
			PublicSite.Edit(root, "App_Data/Cms.xml", "http://example.com/", "/about.aspx?elsewhere");
			// Indexing on publish is what lets a title change become searchable without a full
			// run.
			PublicSite.Edit(root, "web.config", "FireIndexEventOnPagePublished=\"False\"", "FireIndexEventOnPagePublished=\"True\"");
			// Shared attribute prefix for the three channel entries; only name, ItemCount,
			// SyndicationType and SelectedPages differ between them.
			string channel = "<add type=\"Telerik.Cms.Web.RssChannelProvider, Telerik.Cms\" settingsControl=\"Telerik.Cms.Web.UI.RssSettingsControl, Telerik.Cms\""
				+ " viewControl=\"Telerik.Cms.Web.UI.RssViewSettingsControl, Telerik.Cms\" ";
			// The closing channels tag is replaced by the three entries followed by the tag
			// itself. In gone, a fresh random Guid comes first, so its first selected page never
			// exists. Each SelectedPages value ends with a semicolon.
			PublicSite.Edit(root, "web.config", "</channels>", channel + "name=\"chosen\" ItemCount=\"1\" SyndicationType=\"Content\" SelectedPages=\"" + News + ";\"/>"
				+ channel + "name=\"edited\" ItemCount=\"10\" SyndicationType=\"LinkOnly\" SelectedPages=\"\"/>"
				+ channel + "name=\"gone\" ItemCount=\"10\" SyndicationType=\"LinkOnly\" SelectedPages=\"" + Guid.NewGuid() + ";" + News + ";\"/></channels>");
			prepare?.Invoke(root);
		})
		{
		}

		/// <summary>Saves the page's new title (when one is given) on its properties tab, then publishes it from the page editor opened from the pages screen.</summary>
		public static void Publish(SiteFixture site, string id, string title = null)
		{
			using (AdminTabs admin = new AdminTabs(site))
			{
				if (title != null)
					AdminPagesTests.Save(admin, id, "Title", title);
				// Finds the editor link on the pages screen with the page selected, i.e. the first
				// href ending in ?cmspagemode=edit; with no match, Groups[1].Value is an empty
				// string.
				string edit = Regex.Match(admin.Get(AdminPagesTests.Screen + "?select=" + id), "href=\"([^\"]+\\?cmspagemode=edit)\"").Groups[1].Value;
				Assert.Equal(HttpStatusCode.Redirect, EditorTests.Command(admin.Client, edit, "Publish").StatusCode);
			}
		}

		/// <summary>Posts the form of <paramref name="page"/> (or of a fresh GET) back with the given fields.</summary>
		public static string Post(HttpClient client, string url, string page, IDictionary<string, string> fields)
		{
			// With page null, one GET fetches the form first; passing the previous response
			// instead lets a chain of postbacks carry that response's hidden state forward.
			page = page ?? client.GetStringAsync(url).Result;
			Dictionary<string, string> form = SiteFixture.Form(page, fields);
			HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
			// Only 200 is accepted, so a postback answered with a redirect fails the test here
			// rather than returning an empty page.
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Picks the page (the empty Guid for the root, "All Pages") in the search settings' page tree; the settings not yet saved.</summary>
		public static string PickStartingPage(HttpClient client, Dictionary<string, string> keep, string id)
		{
			// Unique name of the page tree inside the settings editor, used as the postback target
			// when a node is picked.
			string tree = SearchTests.Panel + "settings$ctl00$editor$ctl00$ctl00$siteMap";
			// The first post presses Pick so the tree appears; keep is copied into each of the
			// three posts so its fields stay set throughout.
			string page = Post(client, SearchTests.Url, null, new Dictionary<string, string>(keep) { { SearchTests.Settings + "urlPicker", "Pick..." } });
			// Reads the node path from the tree link whose data-value is the id; the postback
			// argument is s followed by digits and dots (s0.1 gives 0.1), with quotes encoded as
			// &#39; in the markup.
			string path = Regex.Match(page, "data-value=\"" + id + "\"[^>]*href=\"javascript:__doPostBack\\(&#39;[^&]+&#39;,&#39;s([\\d.]+)&#39;").Groups[1].Value;
			// Selects that node by raising the tree's event with the same argument, posting back
			// the page from the previous step.
			page = Post(client, SearchTests.Url, page, new Dictionary<string, string>(keep) { { "__EVENTTARGET", tree }, { "__EVENTARGUMENT", "s" + path } });
			// Presses the editor's OK and returns that response, which the caller posts back to
			// save.
			return Post(client, SearchTests.Url, page, new Dictionary<string, string>(keep) { { "__EVENTTARGET", SearchTests.Panel + "settings$ctl00$OK" } });
		}

		/// <summary>
		/// Returns a new client signed in as the test administrator; the caller disposes it.
		/// </summary>
		public static HttpClient Admin(SiteFixture site)
		{
			HttpClient client = site.Client();
			SignIn(client, "/sitefinity/admin/", "admin", "password");
			return client;
		}

		/// <summary>The URLs the search module's query answers for the word.</summary>
		public static string[] Find(HttpClient client, string word)
		{
			// Every caller passes a signed-in client from Admin, since the query box lives on the
			// admin search screen.
			string page = Post(client, SearchTests.Url, null, new Dictionary<string, string> { { SearchTests.Panel + "query", word }, { SearchTests.Panel + "find", "Find" } });
			// The lazy match takes the first searchResults list only; when no list matches, the
			// group is empty and an empty array is returned.
			string list = Regex.Match(page, "<ul id=\"searchResults\">(.*?)</ul>").Groups[1].Value;
			// Hrefs come back in page order and exactly as written, so tests can tell relative
			// URLs from absolute ones.
			return Regex.Matches(list, "<li><a href=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		/// <summary>
		/// Fetches /&lt;channel&gt;.rss, requires status 200 and version 2.0, and returns the
		/// channel's item elements; a feed with no items gives an empty array.
		/// </summary>
		public static XElement[] Feed(HttpClient client, string channel)
		{
			HttpResponseMessage response = client.GetAsync("/" + channel + ".rss").Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			XDocument feed = XDocument.Parse(response.Content.ReadAsStringAsync().Result);
			Assert.Equal("2.0", (string)feed.Root.Attribute("version"));
			return feed.Root.Element("channel").Elements("item").ToArray();
		}
	}

	/// <summary>The same site with the push-only client registered in place of PageIndexProvider.</summary>
	public class PushSite : SearchSite
	{
		/// <summary>
		/// Passed to SearchSite as prepare, so this replacement runs after the channel and indexing
		/// edits.
		/// </summary>
		public PushSite() : base(root => PublicSite.Edit(root, "web.config",
			"client=\"Telerik.Cms.Search.PageIndexProvider, Telerik.Cms\"", "client=\"Telerik.Cms.Web.PageIndexingClient, Telerik.Cms\""))
		{
		}
	}

	/// <summary>
	/// Every class marked with this collection gets the same SearchSite, created before its first
	/// test and disposed after its last.
	/// </summary>
	[CollectionDefinition("SearchSite")]
	public class SearchSiteCollection : ICollectionFixture<SearchSite>
	{
	}

	[CollectionDefinition("PushSite")]
	public class PushSiteCollection : ICollectionFixture<PushSite>
	{
	}

	[Collection("SearchSite")]
	public class SearchTests
	{
		/// <summary>
		/// Field names are nested ASP.NET unique names; Settings prefixes the fields of the search
		/// settings editor.
		/// </summary>
		public const string Url = "/sitefinity/admin/Modules.aspx?module=search", Panel = "ctl00$Content$ctl00$", Settings = Panel + "settings$ctl01$ctl00$";
		private readonly SearchSite site;

		public SearchTests(SearchSite site)
		{
			this.site = site;
		}

		[Fact]
		public void FullRunIndexesThePublishedPublicPagesAndAQueryFindsTheOneWithTheWord()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				// A full run's response lists the indexed URLs as table cells, which the asserts
				// match as text.
				string page = SearchSite.Post(client, Url, null, new Dictionary<string, string> { { Panel + "index", "Index all pages" } });
				Assert.Contains("<td>/products/widgets.aspx</td>", page);
				Assert.Contains("<td>/about.aspx?elsewhere</td>", page);
				Assert.DoesNotContain("<td>/members.aspx</td>", page);
				Assert.Equal(new[] { "/home.aspx" }, SearchSite.Find(client, "Welcome"));

				// Checkboxes are posted only when on, so fireIndexEventOnPagePublished is sent to
				// keep indexing on publish for the other tests.
				SearchSite.Post(client, Url, null, new Dictionary<string, string>
				{
					{ Settings + "indexNonPublicPages", "on" }, { Settings + "fireIndexEventOnPagePublished", "on" }, { Settings + "rootPageToIndex", "" }, { Panel + "save", "Save settings" }
				});
				page = SearchSite.Post(client, Url, null, new Dictionary<string, string> { { Panel + "index", "Index all pages" } });
				Assert.Contains("<td>/members.aspx</td>", page);
			}
		}

		[Fact]
		public void StartingPageOfRootOrUnknownPageIndexesTheWholeSiteAndARelativeUrlItsPage()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				// Fields repeated in every post so that saving the starting page does not clear
				// the publish checkbox.
				Dictionary<string, string> keep = new Dictionary<string, string> { { Settings + "fireIndexEventOnPagePublished", "on" } };
				// Saves url as the starting page (posting back page when given) and then returns
				// the response of a full run.
				Func<string, string, string> run = (page, url) =>
				{
					SearchSite.Post(client, Url, page, new Dictionary<string, string>(keep) { { Settings + "rootPageToIndex", url }, { Panel + "save", "Save settings" } });
					return SearchSite.Post(client, Url, null, new Dictionary<string, string> { { Panel + "index", "Index all pages" } });
				};
				// Picking the empty Guid and saving an empty url sets the whole site as the
				// starting point.
				string index = run(SearchSite.PickStartingPage(client, keep, Guid.Empty.ToString()), "");
				Assert.Contains("<td>/about.aspx</td>", index);
				Assert.Contains("<td>/products/widgets.aspx</td>", index);
				// A relative url limits the run to that page, so about is no longer indexed.
				index = run(null, "news.aspx");
				Assert.Contains("<td>/news.aspx</td>", index);
				Assert.DoesNotContain("<td>/about.aspx</td>", index);
				Assert.Contains("<td>/about.aspx</td>", run(null, "http://example.com/nothing.aspx"));
			}
		}

		[Fact]
		public void PublishingAPageIndexesItsNewWordWithoutAFullRun()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				// The new title stays on this shared page for any later test in the collection.
				SearchSite.Publish(this.site, SearchSite.About, "Zebra");
				Assert.Equal(new[] { "/about.aspx" }, SearchSite.Find(client, "zebra"));
			}
		}

		[Fact]
		public void FeedsHoldTheProvidersItemsAndShowAPageOncePublishedAgain()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				// A missing link element counts as no match instead of throwing.
				Func<XElement, bool> news = item => ((string)item.Element("link") ?? "").EndsWith("/news.aspx");
				Assert.DoesNotContain(SearchSite.Feed(client, "pages"), item => news(item));
				SearchSite.Publish(this.site, SearchSite.News);
				XElement[] items = SearchSite.Feed(client, "pages");
				// Single fails if News appears twice in the feed.
				Assert.Equal("news", (string)items.Single(news).Element("description"));
				// gone still lists News even though the first page in its SelectedPages does not
				// exist.
				Assert.Contains(SearchSite.Feed(client, "gone"), item => news(item));

				// chosen has ItemCount 1, so after this second publish it must hold exactly one
				// item, whose description contains the page text.
				SearchSite.Publish(this.site, SearchSite.News);
				items = SearchSite.Feed(client, "chosen");
				Assert.Contains("News text", (string)Assert.Single(items).Element("description"));
			}
		}

		[Fact]
		public void RssSettingsControlShowsAndSavesTheChannelsSettings()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				SearchSite.Publish(this.site, SearchSite.About);
				// With LinkOnly, every description holds an anchor.
				Assert.All(SearchSite.Feed(client, "edited"), item => Assert.Contains("<a href='", (string)item.Element("description")));

				const string url = "/sitefinity/admin/Modules.aspx?module=rss&channel=edited", settings = Panel + "settings$ctl00$ctl00$";
				string page = client.GetStringAsync(url).Result;
				Assert.Contains("selected=\"selected\" value=\"LinkOnly\"", page);
				// Takes the value of the checkbox placed just before About's link in the page
				// list.
				string box = Regex.Match(page, "<input type=\"checkbox\" name=\"([^\"]+)\" value=\"([^\"]+)\" /><a data-value=\"" + SearchSite.About + "\"").Groups[2].Value;
				// Saves item count 3, PageDescription syndication and About as the only selected
				// page; the response shows the saved values.
				page = SearchSite.Post(client, url, page, new Dictionary<string, string>
				{
					{ settings + "itemCount", "3" }, { settings + "pageSyndicationType", "PageDescription" }, { "pages", "chosen" },
					{ settings + "selectedPages", box }, { Panel + "save", "Save" }
				});
				Assert.Contains("_itemCount\">3</span>", page);
				Assert.Contains("_selectedPages\">about, </span>", page);
				Assert.Contains("selected=\"selected\" value=\"PageDescription\"", page);
				XElement[] items = SearchSite.Feed(client, "edited");
				Assert.NotEmpty(items);
				// With PageDescription, each description is the page's own description text.
				Assert.All(items, item => Assert.Equal("About the company", (string)item.Element("description")));
			}
		}
	}

	[Collection("PushSite")]
	public class PushTests
	{
		private readonly PushSite site;

		public PushTests(PushSite site)
		{
			this.site = site;
		}

		[Fact]
		public void PageIndexingClientPushesThePublishedPagesUrl()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				// With the push client, results hold the absolute URL on this fixture's port,
				// where the default provider gives relative ones.
				SearchSite.Publish(this.site, "1628d2be-2d17-4188-870f-f9b864f20418", "Quokka");
				Assert.Equal(new[] { "http://127.0.0.1:" + this.site.Port + "/products/widgets.aspx" }, SearchSite.Find(client, "quokka"));
			}
		}

		[Fact]
		public void TheStartingNodeIsPickedThroughTheEditorAndKeptWhenSavedAgain()
		{
			using (HttpClient client = SearchSite.Admin(this.site))
			{
				string settings = SearchTests.Settings;
				Dictionary<string, string> keep = new Dictionary<string, string> { { settings + "fireIndexEventOnPagePublished", "on" } };
				string page = SearchSite.PickStartingPage(client, keep, "42c3ec8a-5451-4f9f-9cf7-676abe3f86eb");
				Assert.Contains("value=\"~/products.aspx\"", page);
				page = SearchSite.Post(client, SearchTests.Url, page, new Dictionary<string, string>(keep) { { settings + "rootPageToIndex", "~/products.aspx" }, { SearchTests.Panel + "save", "Save settings" } });
				Assert.Contains("_startingNodeUrl\">~/products.aspx</span>", page);

				// A second save from a fresh GET must still keep the picked id, so the settings
				// store file is read directly.
				SearchSite.Post(client, SearchTests.Url, null, new Dictionary<string, string>(keep) { { settings + "rootPageToIndex", "~/products.aspx" }, { SearchTests.Panel + "save", "Save settings" } });
				Assert.Contains("key=\"StartingNodeId\" value=\"42c3ec8a-5451-4f9f-9cf7-676abe3f86eb\"", File.ReadAllText(Path.Combine(this.site.Root, "App_Data", "Search.xml")));
			}
		}
	}
}
