/*
 * Round-trips the page fields. The first test sets every flag, the cache settings and two header
 * tags, saves as alice, reads back as bob and then switches the page to an external URL. The
 * second test checks that the static URL comes from the parent path. It also covers how additional
 * URLs, their query strings, the redirect flag and the default-URL index are stored and looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using Telerik.Caching;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataPageFieldsTests
	{
		[Fact]
		public void FieldsAndHeaderTagsAreStoredAndReadBack()
		{
			CmsManager manager = As("alice");
			// The one-second slack widens the window DateCreated is checked against below.
			DateTime before = DateTime.Now.AddSeconds(-1);
			ICmsPage page = NewPage(manager, Name("fields"), Guid.Empty);
			page.MenuName = "Menu";
			page.Title = "Title";
			page.Description = "Description";
			page.Keywords = "a, b";
			page.Navigable = false;
			page.DenyAnonymous = true;
			page.RequireSSL = true;
			page.DisableViewState = true;
			page.DenyIndexing = true;
			page.RequireCaching = true;
			ICacheSettings cache = manager.Provider.Cache.CreateCacheSettings();
			cache.Duration = 90;
			cache.SlidingExpiration = true;
			page.CacheSettings = cache;
			// Clearing first leaves the two tags added here as the only ones, so the read-back can
			// expect exactly meta then link.
			page.DeleteAllHeaderControls();
			HtmlMeta meta = new HtmlMeta();
			meta.Attributes.Add("name", "robots");
			meta.Attributes.Add("content", "noindex");
			page.AddHeaderControl(meta);
			HtmlLink link = new HtmlLink();
			link.Attributes.Add("rel", "stylesheet");
			// The ampersands check that the attribute value survives storage unchanged.
			link.Attributes.Add("href", "~/a.css?x=1&y=2");
			page.AddHeaderControl(link);
			manager.SavePage(page);

			// Reading as bob shows Owner and LastModifier stay the saving user, not the reader.
			ICmsPage read = (ICmsPage)As("bob").GetPage(page.ID);
			Assert.Equal(new[] { "Menu", "Title", "Description", "a, b" }, new[] { read.MenuName, read.Title, read.Description, read.Keywords });
			Assert.Equal(new[] { false, true, true, true, true, true },
				new[] { read.Navigable, read.DenyAnonymous, read.RequireSSL, read.DisableViewState, read.DenyIndexing, read.RequireCaching });
			Assert.Equal(90, read.CacheSettings.Duration);
			Assert.True(read.CacheSettings.SlidingExpiration);
			Assert.Equal("alice", read.Owner);
			Assert.Equal("alice", read.LastModifier);
			Assert.InRange(read.DateCreated, before, DateTime.Now);
			Assert.Equal(new[] { "meta", "link" }, read.HeaderControls.Cast<IHeaderControl>().Select(h => h.TagName));
			Dictionary<string, string> linkAttributes = ((IHeaderControl)read.HeaderControls[1]).GetAttributes();
			Assert.Equal("~/a.css?x=1&y=2", linkAttributes["href"]);
			// LoadControl rebuilds an HtmlControl, so the attribute is read off a live control
			// rather than the stored dictionary.
			Assert.Equal("noindex", ((HtmlControl)((IHeaderControl)read.HeaderControls[0]).LoadControl()).Attributes["content"]);

			read.PageType = CmsPageType.ExternalUrl;
			read.ExternalUrl = "http://example.org/";
			manager.SavePage(read);
			read = (ICmsPage)manager.GetPage(page.ID);
			Assert.Equal(CmsPageType.ExternalUrl, read.PageType);
			Assert.Equal("http://example.org/", read.ExternalUrl);
		}

		[Fact]
		public void UrlsComeFromThePathAndTheAdditionalUrls()
		{
			CmsManager manager = As("alice");
			ICmsPage parent = NewPage(manager, Name("urls"), Guid.Empty);
			ICmsPage page = NewPage(manager, "team", parent.ID);
			// StaticUrl is ~/, the parent name, then the page name plus .aspx.
			Assert.Equal("~/" + parent.Name + "/team.aspx", page.StaticUrl);
			Assert.Equal(page.StaticUrl, page.DefaultUrl.Url);

			string alias = "~/" + Name("alias") + ".aspx";
			// The query string and Redirect flag belong to the added URL and come back with it.
			page.AddUrl(alias, "a=1").Redirect = true;
			ICmsUrl other = page.AddUrl("~/" + Name("other") + ".aspx");
			// Index 1 makes the second additional URL the default.
			page.DefaultUrlIndex = 1;
			manager.SavePage(page);

			page = (ICmsPage)new CmsManager().GetPage(page.ID);
			IList<ICmsUrl> urls = page.GetUrls();
			Assert.Equal(new[] { alias, other.Url }, urls.Select(u => u.Url));
			Assert.Equal("a=1", urls[0].QueryString);
			Assert.True(urls[0].Redirect);
			Assert.Equal(other.Url, page.DefaultUrl.Url);
			// An additional URL finds its page by lookup.
			Assert.Equal(page.ID, manager.GetPageByAdditionalUrl(alias).ID);

			page.DeleteUrl(urls[0]);
			// After the delete only one additional URL remains, and -1 sends DefaultUrl back to
			// the static URL, as the last assert checks.
			page.DefaultUrlIndex = -1;
			manager.SavePage(page);
			Assert.Null(manager.GetPageByAdditionalUrl(alias));
			Assert.Equal(page.ID, manager.GetPageByAdditionalUrl(other.Url).ID);
			Assert.Equal(page.StaticUrl, ((ICmsPage)manager.GetPage(page.ID)).DefaultUrl.Url);
		}
	}
}
