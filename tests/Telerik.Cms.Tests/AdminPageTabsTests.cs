/*
 * Drives the admin pages screen over HTTP as a signed-in browser and checks the Permissions,
 * History and all-pages tabs and the language bar. Each fixture builds a copy of the site with a
 * few files edited, and xUnit shares that one copy across every test of the class that asks for
 * it. AdminTabs keeps the last URL and HTML, so each Post rebuilds the form from the page it got
 * last and sends it back to that URL. A test can set Url or Html by hand to post from another
 * address or from an earlier page. The helpers pull postback names, version numbers and grid names
 * out of the markup with regular expressions, so they depend on its exact text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A copy with a role "editors" (the user visitor), a page "team" below "members", and four rows
	/// a page in the all-pages grid.
	/// </summary>
	public class AdminTabsSite : SiteFixture
	{
		/// <summary>
		/// Each edit puts the same closing tag back after the added markup, so the files keep their
		/// shape.
		/// </summary>
		public AdminTabsSite() : base(root =>
		{
			PublicSite.Edit(root, "App_Data/Users.xml", "</users>", "<role name=\"editors\"><member>visitor</member></role></users>");
			PublicSite.Edit(root, "App_Data/Cms.xml", "</Cms>", AdminTabs.Team + "</Cms>");
			// With 4 rows on a grid page, the 9 pages found span several grid pages, so the test
			// can check paging: Page$2 shows rows 5 to 8.
			PublicSite.Edit(root, "sitefinity/admin/ControlTemplates/Pages/AllPagesList.ascx", "PageSize=\"10\"", "PageSize=\"4\"");
		})
		{
		}
	}

	/// <summary>A copy with languages in the path (en, de, fr) and a German version of "about".</summary>
	public class LocalizedAdminSite : SiteFixture
	{
		public LocalizedAdminSite() : base(root => PublicSite.Localize(root, "persistenceMode=\"QueryString\""))
		{
		}
	}

	/// <summary>
	/// A signed-in browser on the pages screen: it keeps the page it got last and posts its form
	/// back (hidden fields, text boxes, checked boxes, selected options) as a browser does.
	/// </summary>
	internal class AdminTabs : IDisposable
	{
		/// <summary>
		/// Appended to Cms.xml. Its ParentID equals Members, so "team" sits below "members" and
		/// answers at /members/team.aspx. It also has DenyAnonymous set and two Versions rows for
		/// the same PageID.
		/// </summary>
		public const string Team = "<Pages><ID>7a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11</ID><ParentID>46124260-d49e-49a9-83f3-55c86be0305c</ParentID><Name>team</Name><PageType>ContentPage</PageType><Navigable>true</Navigable><DenyAnonymous>true</DenyAnonymous><DefaultUrlIndex>-1</DefaultUrlIndex><Owner>admin</Owner></Pages>"
			+ "<Languages><PageID>7a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11</PageID><LangID>127</LangID><MenuName>team</MenuName><Status>Published</Status></Languages>"
			+ "<Versions><ID>8a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11</ID><PageID>7a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11</PageID><LangID>127</LangID><Kind>1</Kind><Version>1</Version><TemplateID>560a8194-7396-43b0-9b78-e6b6548cf5d2</TemplateID></Versions>"
			+ "<Versions><ID>9a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11</ID><PageID>7a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11</PageID><LangID>127</LangID><Version>1</Version><TemplateID>560a8194-7396-43b0-9b78-e6b6548cf5d2</TemplateID></Versions>";
		/// <summary>
		/// Members is Team's ParentID and TeamId is Team's ID, so the tests can select both pages
		/// by id.
		/// </summary>
		public const string Members = "46124260-d49e-49a9-83f3-55c86be0305c", TeamId = "7a1c3e52-5f0b-4d8e-9a53-2f0e6c1b7d11", About = "b8532931-7df3-48d1-b13a-a0d89ef4d4ba";

		/// <summary>
		/// This client belongs to this object alone, so the admin sign-in does not touch the
		/// visitor clients the tests open beside it.
		/// </summary>
		public readonly HttpClient Client;
		/// <summary>
		/// Url is the address Post sends to. Html is the last body, which Post scrapes for the
		/// form.
		/// </summary>
		public string Url, Html;
		public HttpResponseMessage Response;

		public AdminTabs(SiteFixture site)
		{
			this.Client = site.Client();
			SiteFixture.SignIn(this.Client, "/sitefinity/admin/Default.aspx", "admin", "password");
		}

		/// <summary>
		/// Recording the address makes later Posts go back to the page just fetched.
		/// </summary>
		public string Get(string url)
		{
			this.Url = url;
			return this.Read(this.Client.GetAsync(url).Result);
		}

		/// <summary>Selects the page and opens the tab with the text.</summary>
		public string Open(string pageId, string tab, string culture = "")
		{
			// The culture is a path prefix such as "/fr", placed before the admin path.
			this.Get(culture + "/sitefinity/admin/pages.aspx?select=" + pageId);
			// Tab links write their quotes as &#39;. Group 1 is the postback target and group 2
			// the numeric argument. If no link matches, both are empty strings and the post
			// carries no event.
			Match link = Regex.Match(this.Html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;(\\d+)&#39;\\)\"[^>]*>" + tab + "<");
			return this.Post(link.Groups[1].Value, link.Groups[2].Value);
		}

		/// <summary>The postback name of the link or button whose markup ends in the text.</summary>
		public string Target(string text, string within = null)
		{
			// Accepts quotes written as &#39; or as plain '. The text goes into the pattern
			// unescaped, so callers pass fragments such as "<strong>Save<". It gives "" when
			// nothing matches, and the History test relies on that to show a button is absent.
			return Regex.Match(within ?? this.Html, "__doPostBack\\((?:&#39;|')([^&']+)(?:&#39;|'),(?:&#39;|')[^&']*(?:&#39;|')\\)\"[^>]*>" + text).Groups[1].Value;
		}

		/// <summary>Posts the form with the event and the fields (name, value; a null value leaves a field out).</summary>
		public string Post(string target, string argument, params string[] fields)
		{
			// Collects what a browser would send. Fields are keyed by name, so a later element
			// with the same name overwrites an earlier one.
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(this.Html, "<input ([^>]*)>"))
			{
				Dictionary<string, string> a = Attributes(input.Groups[1].Value);
				// An input with no type attribute counts as a text box.
				string type = a.ContainsKey("type") ? a["type"] : "text";
				// Leaves out unnamed, disabled and submit inputs, and check boxes or radios that
				// are not checked. A submit button only gets sent when the caller adds it to
				// fields.
				if (a.ContainsKey("name") && !a.ContainsKey("disabled") && type != "submit" && (type != "checkbox" && type != "radio" || a.ContainsKey("checked")))
					form[a["name"]] = a.ContainsKey("value") ? a["value"] : type == "checkbox" ? "on" : "";
			}
			foreach (Match select in Regex.Matches(this.Html, "<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
			{
				// A browser sends the selected option, or the first one.
				Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				// The first pattern needs selected written before value. Any other order falls
				// back to the first option.
				if (!option.Success)
					option = Regex.Match(select.Groups[2].Value, "<option value=\"([^\"]*)\"");
				// A select with no options is left out of the form.
				if (option.Success)
					form[Attributes(select.Groups[1].Value)["name"]] = WebUtility.HtmlDecode(option.Groups[1].Value);
			}
			foreach (Match area in Regex.Matches(this.Html, "<textarea ([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
				form[Attributes(area.Groups[1].Value)["name"]] = WebUtility.HtmlDecode(area.Groups[2].Value);
			// The event is set after the scraped fields, and the caller's fields come after it, so
			// a field pair can override even these two.
			form["__EVENTTARGET"] = target;
			form["__EVENTARGUMENT"] = argument;
			// The fields come as name and value pairs and must have an even count. For example
			// ("x", null) removes x and ("y", "1") sets y to 1.
			for (int i = 0; i < fields.Length; i += 2)
			{
				if (fields[i + 1] == null)
					form.Remove(fields[i]);
				else
					form[fields[i]] = fields[i + 1];
			}
			// Posts to the stored Url, not to the form's action attribute.
			return this.Read(this.Client.PostAsync(this.Url, new FormUrlEncodedContent(form)).Result);
		}

		private string Read(HttpResponseMessage response)
		{
			this.Response = response;
			// Blocks on the body and keeps both the response and its text for the next call.
			return this.Html = response.Content.ReadAsStringAsync().Result;
		}

		private static Dictionary<string, string> Attributes(string markup)
		{
			// Only name="value" pairs are read, so a flag counts only when written with a value,
			// such as checked="checked". A repeated attribute name makes ToDictionary throw.
			return Regex.Matches(markup, "([\\w-]+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
		}

		public void Dispose()
		{
			this.Client.Dispose();
		}
	}

	/// <summary>
	/// Shares one AdminTabsSite copy, so the tests here change pages that the other tests in the
	/// class also see.
	/// </summary>
	public class AdminPageTabsTests : IClassFixture<AdminTabsSite>
	{
		private readonly SiteFixture site;

		public AdminPageTabsTests(AdminTabsSite site)
		{
			this.site = site;
		}

		private HttpStatusCode Visit(HttpClient client, string url)
		{
			return client.GetAsync(url).Result.StatusCode;
		}

		/// <summary>Opens the page's permissions for editors and saves View allowed or denied.</summary>
		private static void SetView(AdminTabs admin, string pageId, bool allow)
		{
			// Opens the tab, picks "editors" in the roles list by posting it, then ticks one of
			// the View row's two boxes and saves.
			admin.Open(pageId, "Permissions");
			string roles = Regex.Match(admin.Html, "name=\"([^\"]+rolesList)\"").Groups[1].Value;
			// Checks the roles list offers exactly these four roles, in this order.
			Assert.Equal(new[] { "administrators", "editors", "everyone", "owner" }, Regex.Matches(Regex.Match(admin.Html, "rolesList\".*?</select>", RegexOptions.Singleline).Value, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
			admin.Post(roles, "", roles, "editors");
			// Group 1 is the box in the View row's first cell and group 2 the box in its second.
			Match view = Regex.Match(admin.Html, "<th>View</th><td>.*?name=\"([^\"]+)\".*?</td><td>.*?name=\"([^\"]+)\"");
			// Allowing sends the first box as "on" and drops the second. Denying does the reverse,
			// so the two boxes are never sent together.
			admin.Post(admin.Target("<strong class=\"CmsButRight dark\">"), "", view.Groups[1].Value, allow ? "on" : null, view.Groups[2].Value, allow ? null : "on");
			Assert.Contains("The permissions were saved.", admin.Html);
		}

		[Fact]
		public void PermissionsTabGrantsAndDeniesARoleAndAChildFollowsItsParentUntilItBreaksInheritance()
		{
			// The order matters: the visitor starts forbidden, View is granted on "members" and
			// "team" follows it; then "team" breaks inheritance, so a later deny on "members"
			// leaves it open; then inheriting again makes it forbidden.
			using (AdminTabs admin = new AdminTabs(this.site))
			using (HttpClient visitor = this.site.Client())
			{
				SiteFixture.SignIn(visitor, "/members.aspx", "visitor", "visitor1");
				Assert.Equal(HttpStatusCode.Forbidden, this.Visit(visitor, "/members.aspx"));

				SetView(admin, AdminTabs.Members, true);
				Assert.Equal(HttpStatusCode.OK, this.Visit(visitor, "/members.aspx"));
				Assert.Equal(HttpStatusCode.OK, this.Visit(visitor, "/members/team.aspx"));

				admin.Open(AdminTabs.TeamId, "Permissions");
				admin.Post(admin.Target("Break inheritance"), "Break");
				SetView(admin, AdminTabs.Members, false);
				Assert.Equal(HttpStatusCode.Forbidden, this.Visit(visitor, "/members.aspx"));
				Assert.Equal(HttpStatusCode.OK, this.Visit(visitor, "/members/team.aspx"));

				admin.Open(AdminTabs.TeamId, "Permissions");
				admin.Post(admin.Target("Inherit from the parent"), "Inherit");
				Assert.Equal(HttpStatusCode.Forbidden, this.Visit(visitor, "/members/team.aspx"));
			}
		}

		/// <summary>The version numbers listed, and the postback name of the version's button.</summary>
		private static string[] Versions(AdminTabs admin)
		{
			// Reads the number in each history row whose third cell is "admin", newest first as
			// the screen lists them.
			return Regex.Matches(admin.Html, "<td>(\\d+)</td><td>[^<]+</td><td>admin</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		private static string Button(AdminTabs admin, int version, string text)
		{
			// Searches only from the version's cell to the end of its row, so it finds the button
			// of that version alone.
			return admin.Target(text, Regex.Match(admin.Html, "<td>" + version + "</td>.*?</tr>", RegexOptions.Singleline).Value);
		}

		/// <summary>Sets the text of the page's first text control in the page editor and publishes the page.</summary>
		private static void CheckIn(AdminTabs admin, string path, string text)
		{
			// Opens the page editor and takes the EditControl address of the first control whose
			// query has sfdefclid=Text.
			string editor = admin.Client.GetStringAsync(path + "?cmspagemode=edit").Result;
			string url = WebUtility.HtmlDecode(Regex.Match(editor, "controlManager.EditControl\\(&#39;([^&]+&amp;sfdefclid=Text[^&]*&amp;[^&]+)&#39;").Groups[1].Value);
			ControlPropertiesTests.Submit(admin.Client, url, admin.Client.GetStringAsync(url).Result, "editor$ctl01$p_Text", text);
			// Publishing answers with a redirect, and the test asserts it.
			Assert.Equal(HttpStatusCode.Redirect, EditorTests.Command(admin.Client, path + "?cmspagemode=edit", "Publish").StatusCode);
		}

		[Fact]
		public void HistoryTabListsCheckedInVersionsPreviewsThemAndRestoresOrRollsBackToOne()
		{
			// Two check-ins add versions 2 and 3. Restoring 2 adds a version 4 with the text
			// "First". Rolling back to 3 then leaves 3 and 2, and the live page shows "Second"
			// again.
			using (AdminTabs admin = new AdminTabs(this.site))
			using (HttpClient visitor = this.site.Client())
			{
				CheckIn(admin, "/about.aspx", "First");
				CheckIn(admin, "/about.aspx", "Second");
				admin.Open(AdminTabs.About, "History");
				Assert.Equal(new[] { "3", "2" }, Versions(admin));
				Assert.Contains("pageHistory.PreviewVersion(&#39;about.aspx&#39;,&#39;2&#39;)", admin.Html);
				// Version 3 is the current one here, and its row has no Rollback button.
				Assert.Equal("", Button(admin, 3, "Rollback"));
				Assert.Contains("PageHistory.Create(\"/\",\"cmspagemode\",\"pageversion\"", admin.Html);
				Assert.Contains("First", admin.Client.GetStringAsync("/about.aspx?cmspagemode=preview&pageversion=2").Result);

				admin.Post(Button(admin, 2, "Restore"), "");
				Assert.Equal(new[] { "4", "3", "2" }, Versions(admin));
				Assert.Contains("First", visitor.GetStringAsync("/about.aspx").Result);

				admin.Post(Button(admin, 3, "Rollback"), "");
				Assert.Equal(new[] { "3", "2" }, Versions(admin));
				Assert.Contains("Second", visitor.GetStringAsync("/about.aspx").Result);
			}
		}

		private static string[] Names(AdminTabs admin)
		{
			// A child page's link starts with its parent's name and a "&gt;" span. The optional
			// group skips that part, so only the child's own name is captured.
			return Regex.Matches(admin.Html, "GridView1\\$ctl\\d+\\$ctl00&#39;,&#39;&#39;\\)\">(?:[^<]*<span[^>]*>&gt;</span> )?([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		[Fact]
		public void AllPagesGridPagesSortsSearchesSelectsAndDeletesWithChildren()
		{
			// The check-in of "news" makes admin its latest modifier, which the Sort$Modifier
			// checks rely on.
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				CheckIn(admin, "/news.aspx", "News");
				admin.Get("/sitefinity/admin/pages.aspx");
				Assert.Contains("All pages - 9 pages found", admin.Html);
				Assert.Equal(new[] { "home", "about", "products", "widgets" }, Names(admin));
				// The pager link gives the grid's full postback name. The prefix before
				// "GridView1" then builds the names of the search fields.
				string grid = Regex.Match(admin.Html, "__doPostBack\\(&#39;([^&]+GridView1)&#39;,&#39;Page\\$2").Groups[1].Value;
				string prefix = grid.Substring(0, grid.Length - "GridView1".Length);
				admin.Post(grid, "Page$2");
				Assert.Equal(new[] { "hidden", "elsewhere", "members", "news" }, Names(admin));
				// Sorting by the same column twice turns the order around: the first pass shows
				// the start of the names in ascending order, the second the start in descending
				// order.
				admin.Post(grid, "Sort$Name");
				Assert.Equal(new[] { "about", "elsewhere", "hidden", "home" }, Names(admin));
				admin.Post(grid, "Sort$Name");
				Assert.Equal(new[] { "widgets", "team", "products", "news" }, Names(admin));
				admin.Post(grid, "Sort$Modifier");
				Assert.DoesNotContain("news", Names(admin));
				admin.Post(grid, "Sort$Modifier");
				Assert.Contains("news", Names(admin));

				// No event target is sent. The search button goes in as a field, as a browser
				// sends the submit it clicked.
				admin.Post("", "", prefix + "searchField", "Title", prefix + "searchWords", "us", prefix + "searchButton", "Search");
				Assert.Equal(new[] { "about" }, Names(admin));
				admin.Post("", "", prefix + "searchField", "Url", prefix + "searchWords", "/products/widgets.aspx", prefix + "searchButton", "Search");
				Assert.Equal(new[] { "widgets" }, Names(admin));
				// Clicks the row link whose text begins "products <span", which is the link of
				// "widgets" below "products".
				admin.Post(admin.Target("products <span"), "");
				Assert.Contains("<h1>", admin.Html);
				Assert.Contains("widgets</span>", Regex.Match(admin.Html, "<h1>.*?</h1>", RegexOptions.Singleline).Value);

				admin.Get("/sitefinity/admin/pages.aspx");
				// Takes the first cmdDelete after the link named "products". Deleting it takes
				// "widgets" along, so 9 pages drop to 7.
				admin.Post(Regex.Match(admin.Html, "&#39;,&#39;&#39;\\)\">products</a>.*?__doPostBack\\(&#39;([^&]+cmdDelete)", RegexOptions.Singleline).Groups[1].Value, "");
				Assert.Contains("All pages - 7 pages found", admin.Html);
				Assert.DoesNotContain("widgets", Names(admin));
				Assert.Equal(HttpStatusCode.NotFound, admin.Client.GetAsync("/products/widgets.aspx").Result.StatusCode);
			}
		}
	}

	/// <summary>
	/// Runs on the localized copy, which has en, de and fr in the path and a German version of
	/// "about".
	/// </summary>
	public class AdminLanguageVersionsTests : IClassFixture<LocalizedAdminSite>
	{
		private readonly SiteFixture site;

		public AdminLanguageVersionsTests(LocalizedAdminSite site)
		{
			this.site = site;
		}

		private static string[] Cultures(AdminTabs admin, string list)
		{
			// Reads the list whose id ends in the given text; each item carries its culture in
			// data-culture.
			string items = Regex.Match(admin.Html, "<ul id=\"[^\"]*" + list + "\"[^>]*>(.*?)</ul>", RegexOptions.Singleline).Groups[1].Value;
			return Regex.Matches(items, "data-culture=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		private static string Field(AdminTabs admin, string id)
		{
			return Regex.Match(admin.Html, "name=\"([^\"]+\\$" + id + ")\"").Groups[1].Value;
		}

		[Fact]
		public void LanguageBarAddsAVersionThroughTheAddLanguageFormAndTheViewDeletesIt()
		{
			string select = "/sitefinity/admin/pages.aspx?select=" + AdminTabs.About;
			using (AdminTabs admin = new AdminTabs(this.site))
			{
				admin.Get(select);
				Assert.Equal(new[] { "en", "de" }, Cultures(admin, "availableLangList"));
				Assert.Equal(new[] { "fr" }, Cultures(admin, "newLangList"));

				// LanguageBar.js posts the bar's "add:<culture>" to the culture's address.
				string bar = Regex.Match(admin.Html, "__doPostBack\\('([^']+)','add:cult'\\)").Groups[1].Value;
				// Keeps the form scraped from the default address but posts it to the French one.
				admin.Url = "/fr" + select;
				admin.Post(bar, "add:fr");
				Assert.Contains("New language version of", admin.Html);
				// Title and Description are found by the end of their field names, which carry the
				// container prefixes in front.
				admin.Post(admin.Target("Create this language version"), "", Field(admin, "Title"), "A propos", Field(admin, "Description"), "La societe");
				Assert.Equal("/fr/about.aspx?cmspagemode=edit", admin.Response.Headers.Location.OriginalString);
				string page = admin.Client.GetStringAsync("/fr/about.aspx").Result;
				Assert.Contains("A propos", page);
				Assert.Contains("content=\"La societe\"", page);

				// Keeps the grid from while the French version exists. Its row for "about (fr)" is
				// reused after that version is deleted.
				string grid = admin.Get("/sitefinity/admin/pages.aspx");
				admin.Get("/fr" + select);
				Assert.Equal(new[] { "en", "de", "fr" }, Cultures(admin, "availableLangList"));
				// The version view answers with a redirect to the select address it was opened
				// from, without the culture prefix.
				admin.Post(Regex.Match(admin.Html, "__doPostBack\\(&#39;([^&]+deleteVersionButton)&#39;").Groups[1].Value, "");
				Assert.Equal(select, admin.Response.Headers.Location.OriginalString);
				// Delete on the grid's row of the version that is gone leaves the other versions.
				admin.Url = "/sitefinity/admin/pages.aspx";
				admin.Html = grid;
				// Posts from the stale grid, so the delete names a version that is already gone.
				admin.Post(Regex.Match(grid, "about \\(fr\\).*?__doPostBack\\(&#39;([^&]+cmdDelete)&#39;", RegexOptions.Singleline).Groups[1].Value, "");
				admin.Get(select);
				Assert.Equal(new[] { "en", "de" }, Cultures(admin, "availableLangList"));
				Assert.Equal(new[] { "fr" }, Cultures(admin, "newLangList"));
			}
		}
	}
}
