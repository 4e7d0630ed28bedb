/*
 * Drives the per-user settings screen and the dashboard over HTTP against one site copy. Each test
 * checks that a saved choice shows on later requests and on later sign-ins of the same account.
 * The fixture stamps three pages with modification data and adds a page that prints the UI
 * culture, so the language preference can be observed. Save reloads the settings screen before
 * each post, so fields a browser would send unchanged are included. The tests share the copy
 * through the collection, so settings saved by one test stay in place for later ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A copy with the languages en and de, admin access for every signed-in user, and a page that
	/// shows the admin's UI culture.
	/// </summary>
	public class PersonalizationSite : SiteFixture
	{
		private const string GlobalId = "4f1b1c0e-5d7a-4c39-9f67-2b8d1e0a6c11";

		public PersonalizationSite() : base(root =>
		{
			PublicSite.Localize(root, "persistenceMode=\"QueryString\"");
			// Besides the security root variable, gives three pages a modification time and a last
			// modifier, so the dashboard lists have a fixed newest-first order: home, then about,
			// then news. Home's last modifier is the visitor account and the other two are the
			// administrator's.
			PublicSite.Edit(root, "App_Data/Cms.xml", "</Cms>", "<Variables><Name>SecurityRootID</Name><Value>" + GlobalId + "</Value></Variables></Cms>",
				"<MenuName>home</MenuName>", "<MenuName>home</MenuName><DateModified>2026-01-03T00:00:00</DateModified><LastModifier>visitor</LastModifier>",
				"<MenuName>about</MenuName>", "<MenuName>about</MenuName><DateModified>2026-01-02T00:00:00</DateModified><LastModifier>admin</LastModifier>",
				"<MenuName>news</MenuName>", "<MenuName>news</MenuName><DateModified>2026-01-01T00:00:00</DateModified><LastModifier>admin</LastModifier>");
			File.WriteAllText(Path.Combine(root, "App_Data", "Permissions.xml"),
				"<permissions><object id=\"" + GlobalId + "\"><role provider=\"Roles\" role=\"everyone\" grant=\"16\" deny=\"0\"/></object></permissions>");
			// Writes a page into the administration folder, so the test can read the UI culture an
			// administration request ends up with.
			File.WriteAllText(Path.Combine(root, "sitefinity", "admin", "culture.aspx"),
				"<%@ Page Language=\"C#\" %>\nUI culture <%= System.Threading.Thread.CurrentThread.CurrentUICulture.Name %>.");
		})
		{
		}
	}

	[CollectionDefinition("Personalization")]
	public class PersonalizationCollection : ICollectionFixture<PersonalizationSite>
	{
	}

	[Collection("Personalization")]
	public class PersonalizationTests
	{
		private const string Settings = "/sitefinity/admin/Personalization.aspx";
		/// <summary>
		/// Name prefixes of the general and dashboard panels' fields; each posted field name is a
		/// prefix followed by the control's own id.
		/// </summary>
		private const string General = "ctl00$Content$general$ctl00$ctl00$";
		private const string Dashboard = "ctl00$Content$dashboard$ctl00$ctl00$";
		private readonly PersonalizationSite site;

		public PersonalizationTests(PersonalizationSite site)
		{
			this.site = site;
		}

		private HttpClient SignIn(string user = "admin", string password = "password")
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, "/sitefinity/admin/", user, password);
			return client;
		}

		/// <summary>The settings screen's form as a browser posts it: the panels' other fields as they are shown.</summary>
		private static HttpResponseMessage Save(HttpClient client, Dictionary<string, string> fields)
		{
			string page = client.GetStringAsync(Settings).Result;
			// The page editor panel's radio group appears only for users who may edit pages. When
			// it is shown and the caller did not set it, the option currently checked is posted
			// again.
			if (!fields.ContainsKey("ctl00$Content$pageEditor$ctl00$ctl00$mode") && page.Contains("pageEditor$ctl00$ctl00$mode"))
				fields["ctl00$Content$pageEditor$ctl00$ctl00$mode"] = page.Contains("value=\"ClassicRadioButton\" checked") ? "ClassicRadioButton" : "OverlayRadioButton";
			return SiteFixture.PostBack(client, Settings, fields);
		}

		[Fact]
		public void GeneralPanelSavesLanguageStartScreenAndFaq()
		{
			HttpClient client = this.SignIn();
			// The defaults before any save: an English UI, FAQ items on the tools screen and in
			// the template library, and the dashboard as the start screen.
			Assert.Contains("UI culture en.", client.GetStringAsync("/sitefinity/admin/culture.aspx").Result);
			Assert.Contains("Where is the export?", client.GetStringAsync("/sitefinity/admin/CmsAdmin/Tools.aspx").Result);
			Assert.Contains("What happens when I pick a master?", Library(client));
			Assert.Equal("/sitefinity/admin/Default.aspx", client.GetAsync("/sitefinity/default.aspx").Result.Headers.Location.OriginalString);

			string saved = Save(client, new Dictionary<string, string>
			{
				{ General + "LanguageDropDownList", "de" }, { General + "ScreenDropDownList", "~/Sitefinity/Admin/Live.aspx" },
				{ General + "SaveGeneralButton", "Save" }
			}).Content.ReadAsStringAsync().Result;
			Assert.Contains("General settings saved", saved);
			Assert.Contains("<option selected=\"selected\" value=\"de\">", saved);
			Assert.Contains("<option selected=\"selected\" value=\"~/Sitefinity/Admin/Live.aspx\">", saved);
			// The FAQ box was not posted, so, like an unticked checkbox in a browser, it is saved
			// as off.
			Assert.DoesNotMatch("FaqCheckBox\"[^>]*checked", saved);

			// The preferred language holds from the next request of the session on; sfopl=true on an
			// admin URL sets it aside for the rest of the session.
			Assert.Contains("UI culture de.", client.GetStringAsync("/sitefinity/admin/culture.aspx").Result);
			Assert.Contains("UI culture en.", client.GetStringAsync("/sitefinity/admin/culture.aspx?sfopl=true").Result);
			Assert.Contains("UI culture en.", client.GetStringAsync("/sitefinity/admin/culture.aspx").Result);
			// While German is chosen, the FAQ entries are gone from both screens, even though this
			// session has opted out of the language.
			Assert.DoesNotContain("Where is the export?", client.GetStringAsync("/sitefinity/admin/CmsAdmin/Tools.aspx").Result);
			Assert.DoesNotContain("What happens when I pick a master?", Library(client));
			// The start screen is kept without the language that its list shows, and opened in the user's language.
			HttpClient german = this.SignIn();
			Assert.Contains("<option selected=\"selected\" value=\"~/de/Sitefinity/Admin/Live.aspx\">", german.GetStringAsync(Settings).Result);
			Assert.Equal("/de/Sitefinity/Admin/Live.aspx", german.GetAsync("/sitefinity/default.aspx").Result.Headers.Location.OriginalString);
			Save(german, new Dictionary<string, string> { { General + "ScreenDropDownList", "~/de/Sitefinity/Admin/Pages.aspx" }, { General + "SaveGeneralButton", "Save" } });
			Assert.Contains("<option selected=\"selected\" value=\"~/de/Sitefinity/Admin/Pages.aspx\">", german.GetStringAsync(Settings).Result);
			// The first session is still opted out of German, so the stored screen opens there
			// with no culture prefix.
			Assert.Equal("/Sitefinity/Admin/Pages.aspx", client.GetAsync("/sitefinity/default.aspx").Result.Headers.Location.OriginalString);
			Assert.Contains("UI culture de.", this.SignIn().GetStringAsync("/sitefinity/admin/culture.aspx").Result);

			// Choosing English and ticking the FAQ again brings the FAQ back, while the start
			// screen chosen above stays stored for later tests.
			Save(client, new Dictionary<string, string> { { General + "LanguageDropDownList", "en" }, { General + "FaqCheckBox", "on" }, { General + "SaveGeneralButton", "Save" } });
			Assert.Contains("Where is the export?", client.GetStringAsync("/sitefinity/admin/CmsAdmin/Tools.aspx").Result);
		}

		/// <summary>The template library, opened from the templates screen.</summary>
		private static string Library(HttpClient client)
		{
			// The library opens on a postback of the templates screen that names the library
			// control as event target, so it is posted, not fetched.
			return SiteFixture.PostBack(client, "/sitefinity/admin/Templates.aspx", new Dictionary<string, string>
			{
				{ "__EVENTTARGET", "ctl00$Content$templateList$ctl00$ctl00$templatesLibrary" }
			}).Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void PageEditorPanelSavesModeForUsersWhoMayEditPages()
		{
			HttpClient client = this.SignIn();
			string saved = Save(client, new Dictionary<string, string>
			{
				{ "ctl00$Content$pageEditor$ctl00$ctl00$mode", "ClassicRadioButton" }, { "ctl00$Content$pageEditor$ctl00$ctl00$SavePageEditorButton", "Save" }
			}).Content.ReadAsStringAsync().Result;
			Assert.Contains("Page editor settings saved", saved);
			Assert.Contains("value=\"ClassicRadioButton\" checked=\"checked\"", client.GetStringAsync(Settings).Result);

			// The visitor account reaches the settings screen and its general panel but is shown
			// no page editor mode.
			string visitor = this.SignIn("visitor", "visitor1").GetStringAsync(Settings).Result;
			Assert.Contains("GeneralButton", visitor);
			Assert.DoesNotContain("OverlayRadioButton", visitor);
		}

		[Fact]
		public void DashboardPanelHidesItems()
		{
			HttpClient client = this.SignIn();
			string dashboard = client.GetStringAsync("/sitefinity/admin/Default.aspx").Result;
			Assert.Contains("Last modified pages</h2>", dashboard);
			Assert.Contains("<h1>Dashboard</h1>", dashboard);
			// The first and third list boxes are ticked and the main box is left out, so the
			// dashboard heading and the unticked list disappear while the two ticked lists stay.
			string saved = Save(client, new Dictionary<string, string>
			{
				{ Dashboard + "CheckBoxContainer$ctl00$chkRecentItem", "on" },
				{ Dashboard + "CheckBoxContainer$ctl02$chkRecentItem", "on" }, { Dashboard + "SaveDashboardButton", "Save" }
			}).Content.ReadAsStringAsync().Result;
			Assert.Contains("Dashboard settings saved", saved);

			dashboard = client.GetStringAsync("/sitefinity/admin/Default.aspx").Result;
			Assert.DoesNotContain("<h1>Dashboard</h1>", dashboard);
			Assert.DoesNotContain("Last modified pages</h2>", dashboard);
			Assert.Contains("My latest changes</h2>", dashboard);
			Assert.Contains("New users</h2>", dashboard);

			// Ticking every box again, the main box included, brings the dashboard heading back.
			Save(client, new Dictionary<string, string>
			{
				{ Dashboard + "ShowMainCheckBox", "on" }, { Dashboard + "CheckBoxContainer$ctl00$chkRecentItem", "on" }, { Dashboard + "CheckBoxContainer$ctl01$chkRecentItem", "on" },
				{ Dashboard + "CheckBoxContainer$ctl02$chkRecentItem", "on" }, { Dashboard + "SaveDashboardButton", "Save" }
			});
			Assert.Contains("<h1>Dashboard</h1>", client.GetStringAsync("/sitefinity/admin/Default.aspx").Result);
		}

		[Fact]
		public void DashboardShowsItemsByRowsPerPage()
		{
			HttpClient client = this.SignIn();
			// Posts one row for each of the three lists, with one list's selector as event target
			// as its automatic postback would; the values of all three lists take effect.
			string dashboard = SiteFixture.PostBack(client, "/sitefinity/admin/Default.aspx", new Dictionary<string, string>
			{
				{ "ctl00$Content$showMyLatestChanges$rows", "1" }, { "ctl00$Content$showLastModifiedPages$rows", "1" }, { "ctl00$Content$showNewUsers$rows", "1" },
				{ "__EVENTTARGET", "ctl00$Content$showLastModifiedPages$rows" }
			}).Content.ReadAsStringAsync().Result;
			// One row each, the newest first: admin's last change, the last change of anyone, the first user.
			MatchCollection rows = Regex.Matches(dashboard, "<tr><td>(.*?)</tr>");
			Assert.Equal(3, rows.Count);
			Assert.Contains("<a href=\"/Sitefinity/Admin/Pages.aspx?select=b8532931-7df3-48d1-b13a-a0d89ef4d4ba\">about", rows[0].Value);
			Assert.Contains("<a href=\"/Sitefinity/Admin/Pages.aspx?select=df719e54-4893-465d-ab34-0ae214a76883\">home", rows[1].Value);
			Assert.Contains("<td>admin</td>", rows[2].Value);

			// The setting holds for the user's later visits.
			string later = this.SignIn().GetStringAsync("/sitefinity/admin/Default.aspx").Result;
			Assert.Equal(3, Regex.Matches(later, "<tr><td>").Count);
			Assert.Contains("<option selected=\"selected\" value=\"1\">", later);
		}
	}
}
