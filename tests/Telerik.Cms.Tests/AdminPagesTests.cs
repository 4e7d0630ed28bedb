/*
 * Checks the admin gate, the main menu, the site map tree, page creation, properties, URLs, output
 * caching, the tree tools and the breadcrumb of the pages screen over HTTP. AdminPagesSite makes
 * visitor an editor, sets a security root and writes the permission entries. AdminGateTests
 * instead uses the plain copy of the "Site" collection. The helpers post as SiteMapPanel.js does:
 * the hidden field Panel+"ctl00" carries a page id or a move, and the event target is
 * Panel+"ctl01". All tests in AdminPagesTests share one copy, so pages they create, rename or
 * delete stay for the tests after them.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A copy where the role "editors" (the user visitor) has CMS access, views the pages and may not
	/// view the page "hidden".
	/// </summary>
	public class AdminPagesSite : SiteFixture
	{
		/// <summary>
		/// Used both as the SecurityRootID variable and as the id of the first permission entry, so
		/// the two refer to the same object.
		/// </summary>
		public const string Root = "3f9d2f6e-2b1a-4c55-8a0e-5d7c2a9b1e01";

		public AdminPagesSite() : base(root =>
		{
			PublicSite.Edit(root, "App_Data/Users.xml", "</users>", "<role name=\"editors\"><member>visitor</member></role></users>");
			PublicSite.Edit(root, "App_Data/Cms.xml", "</Cms>", "<Variables><Name>SecurityRootID</Name><Value>" + Root + "</Value></Variables></Cms>");
			// Replaces any Permissions.xml the copy has. The entry on Hidden is the one with a
			// nonzero deny for editors, and TreeShowsViewablePagesAndExpandsToChildren checks that
			// visitor does not see that page.
			File.WriteAllText(Path.Combine(root, "App_Data", "Permissions.xml"), "<permissions>"
				+ "<object id=\"" + Root + "\"><role provider=\"Roles\" role=\"editors\" grant=\"16\" deny=\"0\"/></object>"
				+ "<object id=\"8840e42e-ea15-4f38-89d9-69625b759a54\"><role provider=\"Roles\" role=\"editors\" grant=\"1\" deny=\"0\"/></object>"
				+ "<object id=\"" + AdminPagesTests.Hidden + "\"><role provider=\"Roles\" role=\"editors\" grant=\"0\" deny=\"1\"/></object></permissions>");
		})
		{
		}
	}

	/// <summary>The admin gate on the plain copy, where visitor has no CMS access.</summary>
	[Collection("Site")]
	public class AdminGateTests
	{
		private readonly SiteFixture site;

		public AdminGateTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void AdminScreenNeedsCmsAccess()
		{
			// An anonymous request is sent to the login page with the screen as ReturnUrl. After
			// signing in, visitor gets 403 without the tree. The admin then gets 200 with the
			// tree.
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = client.GetAsync("/sitefinity/admin/pages.aspx").Result;
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.EndsWith("/sitefinity/login.aspx?ReturnUrl=%2fsitefinity%2fadmin%2fpages.aspx", response.Headers.Location.OriginalString);
				SiteFixture.SignIn(client, "/sitefinity/admin/pages.aspx", "visitor", "visitor1");
				response = client.GetAsync("/sitefinity/admin/pages.aspx").Result;
				Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				Assert.DoesNotContain("SiteNavigation", response.Content.ReadAsStringAsync().Result);
			}
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				Assert.Contains("SiteNavigation", admin.Get("/sitefinity/admin/pages.aspx"));
				Assert.Equal(HttpStatusCode.OK, admin.Response.StatusCode);
			}
		}
	}

	/// <summary>
	/// The pages screen over HTTP: Pages.aspx with the site map panel (tree, its tools and the
	/// postbacks of SiteMapPanel.js) beside the page editor (view and properties tabs).
	/// </summary>
	public class AdminPagesTests : IClassFixture<AdminPagesSite>
	{
		public const string Hidden = "e8c3200a-6ec7-44e0-9635-b466f9f8cd25", Products = "42c3ec8a-5451-4f9f-9cf7-676abe3f86eb",
			News = "5be8ebfb-609f-46bc-af13-0c2b7e83f0bc", Elsewhere = "b2352905-f656-4a1b-93e8-334e44fde82f";
		/// <summary>
		/// Panel is the naming prefix of the site map panel, and Tools is the prefix of its tool
		/// buttons.
		/// </summary>
		internal const string Screen = "/sitefinity/admin/pages.aspx", Panel = "ctl00$Content$siteMap$", Tools = Panel + "ctl02$ctl00$";
		private readonly SiteFixture site;

		public AdminPagesTests(AdminPagesSite site)
		{
			this.site = site;
		}

		/// <summary>Clicks the tree node of the page, as SiteMapPanel.js posts it.</summary>
		internal static string Select(AdminTabs admin, string id)
		{
			// Loads the screen first so the post carries its current hidden fields.
			admin.Get(Screen);
			return admin.Post(Panel + "ctl01", "", Panel + "ctl00", id);
		}

		private static string Field(AdminTabs admin, string id)
		{
			// Gives the first name ending in "$" plus the id. The id may hold a regex fragment
			// such as "ctl03\\$AttrValue" to pick a later row.
			return Regex.Match(admin.Html, "name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
		}

		/// <summary>Opens the page's properties and saves them with the fields (ID in the form, value).</summary>
		internal static string Save(AdminTabs admin, string page, params string[] fields)
		{
			admin.Open(page, "Properties");
			// Even positions are field ids turned into full names, odd positions are values:
			// ("Title", "Latest news") becomes (name ending $Title, "Latest news").
			return admin.Post(admin.Target("<strong>Save<"), "", fields.Select((f, i) => i % 2 == 0 ? Field(admin, f) : f).ToArray());
		}

		private static string Id(string html, string name)
		{
			return Regex.Match(html, "data-value=\"([^\"]+)\"[^>]*>" + name + "<").Groups[1].Value;
		}

		/// <summary>Creates a page under the parent through New and the insert form; gives the address it goes to.</summary>
		private static string Create(AdminTabs admin, string parent, string name, string type = "2", params string[] fields)
		{
			Select(admin, parent);
			admin.Post(Tools + "newPage", "");
			// The type defaults to "2". The tests show "2" redirecting to the screen with select=
			// and "0" redirecting to the new page's editor.
			admin.Post(admin.Target("<strong>Create<"), "", new[] { "PageName", name, "MenuLabel", name, "PageTypeOptions", type }.Concat(fields)
				.Select((f, i) => i % 2 == 0 ? Field(admin, f) : f).ToArray());
			// When the form comes back without a redirect, as it does on a name that is taken,
			// this returns null.
			return admin.Response.Headers.Location == null ? null : admin.Response.Headers.Location.OriginalString;
		}

		private static string[] Tree(string html)
		{
			// Gives the names of the tree nodes in document order.
			return Regex.Matches(html, "data-value=\"[^\"]+\"[^>]*>([^<]+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		private static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void MainMenuListsEntriesForUserRightsAndMarksCurrent()
		{
			// The admin sees every menu entry with "Pages" marked selected. Visitor sees the site
			// map but not Templates or any CmsAdmin screen.
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				string html = admin.Get(Screen);
				Assert.Matches("<title>[^<]*Pages - Sitefinity 3.0\\s*</title>", html);
				Assert.Contains("<li class=\"selected\"><a href=\"/Sitefinity/Admin/Pages.aspx\">Pages</a><ul><li><a href=\"/Sitefinity/Admin/Pages.aspx\">Site map</a></li>"
					+ "<li><a href=\"/Sitefinity/Admin/Templates.aspx\">Templates</a></li></ul>", html);
				foreach (string entry in new[] { "Default.aspx\">Dashboard", "CmsAdmin/Users.aspx\">Users", "CmsAdmin/Permissions.aspx\">Permissions", "Live.aspx\">Live site" })
					Assert.Contains(entry, html);
			}
			using (HttpClient client = this.site.Client())
			{
				SiteFixture.SignIn(client, Screen, "visitor", "visitor1");
				string html = client.GetStringAsync(Screen).Result;
				Assert.Contains("Pages.aspx\">Site map", html);
				Assert.DoesNotContain("Templates.aspx", html);
				Assert.DoesNotContain("CmsAdmin/", html);
			}
		}

		[Fact]
		public void TreeShowsViewablePagesAndExpandsToChildren()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				admin.Get(Screen);
				Assert.Contains("data-value=\"" + Hidden + "\"", admin.Html);
				Assert.DoesNotContain("widgets", Tree(admin.Html));
				// The argument is "e0." followed by the position of "products" in the name list,
				// less one: if "products" is at index 3, it posts "e0.2".
				admin.Post(Tools + "SiteNavigation", "e0." + (Tree(admin.Html).ToList().IndexOf("products") - 1));
				Assert.Contains("widgets", Tree(admin.Html));
			}
			using (HttpClient client = this.site.Client())
			{
				SiteFixture.SignIn(client, Screen, "visitor", "visitor1");
				string html = client.GetStringAsync(Screen).Result;
				Assert.Contains("data-value=\"" + AdminTabs.About + "\"", html);
				Assert.DoesNotContain("data-value=\"" + Hidden + "\"", html);
			}
		}

		[Fact]
		public void SelectedPageShowsPreviewEditLinkAndOwner()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// A content page shows a preview frame and an edit link. The group page "products"
				// shows the group view without an edit link, and the external page shows its
				// target address.
				string html = admin.Get(Screen + "?select=" + AdminTabs.About);
				Assert.Contains("src=\"/about.aspx?cmspagemode=preview&amp;locknavigation=true\"", html);
				Assert.Contains("href=\"/about.aspx?cmspagemode=edit\"", html);
				Assert.Contains("Owner: admin", html);
				html = Select(admin, Products);
				Assert.Contains("src=\"/sitefinity/admin/GroupPageView.aspx\"", html);
				Assert.Contains("This is a group page.", html);
				Assert.DoesNotContain("cmspagemode=edit", html);
				Assert.Equal(HttpStatusCode.OK, admin.Client.GetAsync("/sitefinity/admin/GroupPageView.aspx").Result.StatusCode);
				html = Select(admin, Elsewhere);
				Assert.Contains("src=\"http://example.com/\"", html);
				Assert.Contains("This is an external page.", html);
			}
		}

		[Fact]
		public void NewPageIsLastChildAndNameMustBeFree()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// The first "shelf" redirects to the screen. The second with the same name returns
				// null and shows the error. "offer" with type "0" redirects to its editor. New
				// pages follow "widgets" in the order they were made.
				string shelf = Create(admin, Products, "shelf");
				Assert.StartsWith(Screen + "?select=", shelf);
				Assert.Null(Create(admin, Products, "shelf"));
				Assert.Contains("A page with this name already exists at this level.", admin.Html);
				Assert.Equal("/products/offer.aspx?cmspagemode=edit", Create(admin, Products, "offer", "0", "Title", "Our offer"));
				Assert.Equal(new[] { "widgets", "shelf", "offer" }, Tree(admin.Get(shelf)).SkipWhile(n => n != "widgets").Take(3));
			}
		}

		[Fact]
		public void PropertiesAreSavedAndShownOnPublicPage()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				admin.Open(Hidden, "Properties");
				// Opens the meta section and then adds a URL row, so the fields saved below exist
				// in the form.
				admin.Post(admin.Target("meta"), "");
				admin.Post(admin.Target("Add a URL"), "");
				admin.Post(admin.Target("<strong>Save<"), "", Field(admin, "MenuLabel"), "Props menu", Field(admin, "Title"), "Props title",
					Field(admin, "Description"), "Props text", Field(admin, "Keywords"), "p1, p2", Field(admin, "Navigable"), "1",
					Field(admin, "AttrValue"), "author", Field(admin, "ctl03\\$AttrValue"), "Ann", Field(admin, "UrlText"), "~/props-alias.aspx");
				Assert.Contains("The properties were saved.", admin.Html);
				string html = admin.Client.GetStringAsync("/hidden.aspx").Result;
				Assert.Matches("<title>\\s*Props title\\s*</title>", html);
				Assert.Contains("<meta name=\"Description\" content=\"Props text\"", html);
				Assert.Contains("<meta name=\"Keywords\" content=\"p1, p2\"", html);
				Assert.Contains("<meta name=\"author\" content=\"Ann\"", html);
				Assert.Contains("Props title", admin.Client.GetStringAsync("/props-alias.aspx").Result);
				Assert.Contains(">Props menu</a>", admin.Client.GetStringAsync("/about.aspx").Result);

				// Once anonymous access is denied, a plain client is sent to the login page, and
				// the alias with Redirect on sends it to /hidden.aspx.
				Save(admin, Hidden, "DenyAnonymous", "1", "Redirect", "on");
				using (HttpClient anonymous = this.site.Client())
				{
					Assert.Contains("/sitefinity/login.aspx", anonymous.GetAsync("/hidden.aspx").Result.Headers.Location.OriginalString);
					Assert.EndsWith("/hidden.aspx", anonymous.GetAsync("/props-alias.aspx").Result.Headers.Location.OriginalString);
				}
				admin.Open(Hidden, "Properties");
				// Targets the radio at index 2 of the page type list, whose id is the field name
				// with "$" turned into "_" and "_2" appended. The value "1" goes in with the post
				// so the form shows ExternalURL.
				admin.Post(Field(admin, "PageTypeOptions").Replace('$', '_') + "_2", "", Field(admin, "PageTypeOptions"), "1");
				admin.Post(admin.Target("<strong>Save<"), "", Field(admin, "ExternalURL"), "http://example.org/", Field(admin, "DenyAnonymous"), "0");
				Assert.Equal("http://example.org/", admin.Client.GetAsync("/hidden.aspx").Result.Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void UrlOfAnotherPageIsRefused()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// /company.aspx already leads to "about", as the last line checks, so saving it
				// for "news" is refused and the address keeps pointing there.
				admin.Open(News, "Properties");
				admin.Post(admin.Target("Add a URL"), "");
				admin.Post(admin.Target("<strong>Save<"), "", Field(admin, "UrlText"), "~/company.aspx");
				Assert.Contains("Each URL must be unique.", admin.Html);
				Assert.EndsWith("/about.aspx", admin.Client.GetAsync("/company.aspx").Result.Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void DefaultUrlStaysOnItsAddressWhenAnEarlierOneIsDeleted()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				admin.Open("1628d2be-2d17-4188-870f-f9b864f20418", "Properties");
				admin.Post(admin.Target("Add a URL"), "");
				// Adding a second row keeps the text typed into the first, because the post
				// carries it.
				admin.Post(admin.Target("Add a URL"), "", Field(admin, "UrlText"), "~/w-one.aspx");
				string second = Regex.Matches(admin.Html, "name=\"([^\"]*\\$UrlText)\"")[1].Groups[1].Value;
				// Marks the second URL as default through its SetDefault button, then deletes the
				// first row. The menu link then still goes to the second address.
				admin.Post(second.Replace("UrlText", "SetDefault"), "", Field(admin, "UrlText"), "~/w-one.aspx", second, "~/w-two.aspx");
				admin.Post(Field(admin, "UrlText").Replace("UrlText", "DeleteButton"), "");
				admin.Post(admin.Target("<strong>Save<"), "");
				Assert.Contains("href=\"/w-two.aspx\">widgets<", admin.Client.GetStringAsync("/about.aspx").Result);
			}
		}

		[Fact]
		public void CachedPageIsServedFromCacheUntilSaved()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// The first request fills the cache, so the second one is served with an ETag.
				// Saving drops the cache entry: the next response has no ETag and shows the new
				// title, and the one after is cached again.
				admin.Client.GetAsync("/news.aspx").Wait();
				HttpResponseMessage cached = admin.Client.GetAsync("/news.aspx").Result;
				Assert.NotNull(cached.Headers.ETag);
				Assert.Contains("News text", Body(cached));
				Save(admin, News, "Title", "Latest news");
				HttpResponseMessage fresh = admin.Client.GetAsync("/news.aspx").Result;
				Assert.Null(fresh.Headers.ETag);
				Assert.Matches(@"<title>\s*Latest news\s*</title>", Body(fresh));
				cached = admin.Client.GetAsync("/news.aspx").Result;
				Assert.NotNull(cached.Headers.ETag);
				Assert.Contains("Latest news", Body(cached));
			}
		}

		[Fact]
		public void TreeToolsMoveCopyDeleteAndSetHomePage()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// Create returns "…?select=<id>", so the part after the last "=" is the new page's
				// id.
				string box = Create(admin, "00000000-0000-0000-0000-000000000000", "box").Split('=').Last();
				string a = Create(admin, box, "a").Split('=').Last(), b = Create(admin, box, "b").Split('=').Last(), c = Create(admin, box, "c").Split('=').Last();
				Select(admin, box);
				// The value "a,b,below" moves a below b, turning a, b, c into b, a, c.
				admin.Post(Panel + "ctl01", "", Panel + "ctl00", a + "," + b + ",below");
				Assert.Equal(new[] { "b", "a", "c" }, Tree(admin.Html).SkipWhile(n => n != "box").Skip(1).Take(3));
				Select(admin, c);
				// moveUp on c gives b, c, a, and moveDown then puts c back after a.
				admin.Post(Tools + "moveUp", "");
				Assert.Equal(new[] { "b", "c", "a" }, Tree(admin.Html).SkipWhile(n => n != "box").Skip(1).Take(3));
				admin.Post(Tools + "moveDown", "");
				// Moving "box" under its own child "a" is refused with a message.
				admin.Post(Panel + "ctl01", "", Panel + "ctl00", box + "," + a);
				Assert.Contains("A page cannot be moved under itself or under one of its own child pages.", admin.Html);
				Select(admin, a);
				admin.Post(Tools + "duplicate", "");
				Select(admin, box);
				admin.Post(Tools + "duplicateAll", "");
				Assert.Equal(new[] { "box", "box", "b", "a", "c", "a" }, Tree(admin.Html).Skip(Tree(admin.Html).Length - 6));

				Select(admin, News);
				// After "news" becomes the home page, "/" redirects to /news.aspx.
				admin.Post(Tools + "homePage", "");
				Assert.EndsWith("/news.aspx", admin.Client.GetAsync("/").Result.Headers.Location.OriginalString);
				Select(admin, box);
				// Deleting "box" takes its children too, so /box/b.aspx answers 404.
				admin.Post(Tools + "delete", "");
				Assert.Contains("The page was deleted.", admin.Html);
				Assert.DoesNotContain("data-value=\"" + box + "\"", admin.Html);
				Assert.Equal(HttpStatusCode.NotFound, admin.Client.GetAsync("/box/b.aspx").Result.StatusCode);
			}
		}

		[Fact]
		public void SiteMapPanelBuildsItsOwnTemplateWhenItsFileIsMissing()
		{
			string template = Path.Combine(this.site.Root, "sitefinity", "admin", "ControlTemplates", "Pages", "SiteMapPanel.ascx");
			// Moves the template aside, and the finally block puts it back so later tests on the
			// shared copy still find it.
			File.Move(template, template + ".off");
			try
			{
				using (AdminTabs admin = new AdminTabs(this.site))
				{
					admin.Get(Screen);
					Assert.Equal(HttpStatusCode.OK, admin.Response.StatusCode);
					Assert.Contains("data-value=\"" + News + "\"", admin.Html);
				}
			}
			finally
			{
				File.Move(template + ".off", template);
			}
		}

		[Fact]
		public void BreadcrumbShowsChainAndSelectsCrumb()
		{
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// With "products" selected its child "widgets" is in the tree, so Id can read its
				// data-value.
				Select(admin, Id(admin.Get(Screen + "?select=" + Products), "widgets"));
				Assert.Matches("<h1>.*>products</a>.*widgets", admin.Html.Replace("\n", ""));
				// Searches only within the <h1> so it clicks the "products" crumb, not the tree
				// node.
				admin.Post(admin.Target("products", Regex.Match(admin.Html, "<h1>.*?</h1>", RegexOptions.Singleline).Value), "");
				Assert.Contains("src=\"/sitefinity/admin/GroupPageView.aspx\"", admin.Html);
			}
		}
	}
}
