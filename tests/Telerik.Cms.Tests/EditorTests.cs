/*
 * Runs the in-place page editor over HTTP against a site copy and asserts on the returned HTML.
 * Before the site starts, the fixture edits the copy's configuration, store, users and
 * permissions. Each test signs in, reads a page to learn the generated field names, and posts the
 * form back as the editor's scripts would. The helpers find control keys, designer titles and
 * postback targets with regular expressions, so they depend on the exact markup. All tests share
 * one site instance through the collection, so controls published or checked out by one test stay
 * for the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A copy with a German version of "about" (cookie languages), a second administrator "editor"
	/// and a "writer" who may enter the administration (CmsAccess) but holds no page rights; both
	/// sign in with the visitor's password.
	/// </summary>
	public class EditorSite : SiteFixture
	{
		public const string RootId = "0e6a9a3c-1d5e-4a8e-9d2e-3f0c5b8e7a11";

		/// <summary>
		/// The lambda runs on the copy's root folder before the site starts; each edit asserts that
		/// its search text is present, so a changed seed file fails here.
		/// </summary>
		public EditorSite() : base(root =>
		{
			PublicSite.Localize(root, "persistenceMode=\"Cookie\"");
			// Appends a variable that names the security root object; the permission file written
			// below grants rights on the same id.
			PublicSite.Edit(root, "App_Data/Cms.xml", "</Cms>", "<Variables><Name>SecurityRootID</Name><Value>" + RootId + "</Value></Variables></Cms>");
			string users = File.ReadAllText(Path.Combine(root, "App_Data", "Users.xml"));
			// Copies the visitor's user element under new names, so both new accounts get the
			// visitor's stored password without this code writing one.
			string visitor = Regex.Match(users, "<user name=\"visitor\"[^>]*/>").Value;
			// Adding a member after the admin member makes the editor account a second
			// administrator, and the new role gives the writer something to grant permissions to.
			PublicSite.Edit(root, "App_Data/Users.xml", "<member>admin</member>", "<member>admin</member><member>editor</member>",
				"</users>", visitor.Replace("\"visitor\"", "\"editor\"") + visitor.Replace("\"visitor\"", "\"writer\"")
					+ "<role name=\"writers\"><member>writer</member></role></users>");
			// Overwrites the whole permission file, so the writers role holds a single grant on
			// the security root and no other entries exist.
			File.WriteAllText(Path.Combine(root, "App_Data", "Permissions.xml"), "<permissions><object id=\"" + RootId
				+ "\"><role provider=\"Roles\" role=\"writers\" grant=\"16\" deny=\"0\"/></object></permissions>");
		})
		{
		}
	}

	[CollectionDefinition("Editor")]
	public class EditorCollection : ICollectionFixture<EditorSite>
	{
	}

	/// <summary>The in-place page editor (?cmspagemode=edit) and the preview, driven as its scripts do.</summary>
	[Collection("Editor")]
	public class EditorTests
	{
		private readonly EditorSite site;

		public EditorTests(EditorSite site)
		{
			this.site = site;
		}

		/// <summary>
		/// Gets a new client from the fixture and signs it in through the administration login;
		/// with no arguments it signs in as the administrator.
		/// </summary>
		private HttpClient SignedIn(string user = "admin", string password = "password")
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, "/sitefinity/", user, password);
			return client;
		}

		private static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Posts the toolbox's form as toolbox.js does: the pick, the zone, the index and the button.</summary>
		internal static HttpResponseMessage Toolbox(HttpClient client, string url, string button, string item, string zone, string index)
		{
			// Fetches the page first to learn the naming-container prefix from the field ending in
			// "$sel". For example, a select named "a$tb$sel" gives the prefix "a$tb$", so the zone
			// is posted as "a$tb$addCtrl_zns".
			string page = client.GetStringAsync(url).Result;
			string prefix = Regex.Match(page, "name=\"([^\"]+\\$)sel\"").Groups[1].Value;
			// Only the add button is posted with the value "Add"; any other button, such as
			// moveCtrl, is posted with an empty value.
			return SiteFixture.PostBack(client, url, new Dictionary<string, string>
			{
				{ prefix + "sel", item }, { prefix + "addCtrl_zns", zone }, { prefix + "tIdx", index }, { prefix + button, button == "addCtrl" ? "Add" : "" }
			});
		}

		internal static string ToolboxKey(HttpClient client, string url, string name)
		{
			// Returns the controlId attribute of the toolbox entry whose text is exactly the given
			// name. The name goes into the pattern unescaped, and the result is an empty string
			// when nothing matches.
			return Regex.Match(client.GetStringAsync(url).Result, "controlId=\"([^\"]+)\"[^>]*>" + name + "<").Groups[1].Value;
		}

		/// <summary>The zone designers' controls as "zone:title" in page order.</summary>
		internal static List<string> Designers(string page)
		{
			List<string> found = new List<string>();
			string zone = null;
			// One pattern matches either a zone's opening div or a designer title. A zone match
			// sets the current zone, and each title that follows is tagged with it. For example,
			// div id="Content" followed by the title "Text - Literal" gives "Content:Text -
			// Literal". A title found before any zone comes out as ":title".
			foreach (Match m in Regex.Matches(page, "<div id=\"(\\w+)\" class=\"ContentArea|class=\"controlName\">([^<]*)<"))
				if (m.Groups[1].Success)
					zone = m.Groups[1].Value;
				else
					found.Add(zone + ":" + m.Groups[2].Value);
			return found;
		}

		internal static HttpResponseMessage Command(HttpClient client, string url, string text)
		{
			string page = client.GetStringAsync(url).Result;
			// Takes the postback target from the link whose text starts with the given text, with
			// an optional strong tag before it. Only __EVENTTARGET is posted, as clicking that
			// link would.
			string target = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">(<strong[^>]*>)?" + text).Groups[1].Value;
			return SiteFixture.PostBack(client, url, new Dictionary<string, string> { { "__EVENTTARGET", target } });
		}

		[Fact]
		public void EditModeChecksThePageOutAndLocksItForOthers()
		{
			HttpClient admin = this.SignedIn();
			// The administrator opens edit mode first, which checks the page out; the other
			// accounts below then meet the lock.
			HttpResponseMessage edit = admin.GetAsync("/hidden.aspx?cmspagemode=edit").Result;
			Assert.Equal(HttpStatusCode.OK, edit.StatusCode);
			string page = Body(edit);
			Assert.Contains("class=\"CmsPageToolBar\"", page);
			Assert.Contains("<h3>Content</h3>", page);
			Assert.Contains("Hidden text", page);
			// The master's menu needs no script that the toolbar's ScriptManager would replace.
			Assert.DoesNotContain("new Sys.WebForms.Menu", page);

			HttpResponseMessage other = this.SignedIn("editor", "visitor1").GetAsync("/hidden.aspx?cmspagemode=edit").Result;
			// A second administrator is not given the locked page but is redirected to its
			// preview.
			Assert.Equal(HttpStatusCode.Redirect, other.StatusCode);
			Assert.Equal("/hidden.aspx?cmspagemode=preview", other.Headers.Location.OriginalString);

			HttpClient writerClient = this.SignedIn("writer", "visitor1");
			Assert.Equal(HttpStatusCode.OK, writerClient.GetAsync("/sitefinity/admin/Default.aspx").Result.StatusCode);
			HttpResponseMessage writer = writerClient.GetAsync("/hidden.aspx?cmspagemode=edit").Result;
			// Access to the administration is not enough to edit: the writer gets no OK response
			// and no toolbar.
			Assert.NotEqual(HttpStatusCode.OK, writer.StatusCode);
			Assert.DoesNotContain("CmsPageToolBar", Body(writer));
		}

		[Fact]
		public void ToolboxAddsMovesAndDeletesControls()
		{
			HttpClient admin = this.SignedIn();
			const string url = "/products/widgets.aspx?cmspagemode=edit";
			string added = Body(Toolbox(admin, url, "addCtrl", ToolboxKey(admin, url, "Label"), "content", "0"));
			// Index 0 in the content zone puts the new label before the literal that is already on
			// the page.
			Assert.Equal(new[] { "Content:Label1 - Label", "Content:Text - Literal" }, Designers(added).ToArray());

			// Reads the new control's id from the editor script call that registers it at index 0
			// of the content zone; the move below posts that id as the selected item.
			string id = Regex.Match(added, "controlManager.AddControl\\('[^']*', '[^']*', 0, '([^']*)', 'Content'\\)").Groups[1].Value;
			string moved = Body(Toolbox(admin, url, "moveCtrl", id, "header", "0"));
			Assert.Equal(new[] { "Header:Label1 - Label", "Content:Text - Literal" }, Designers(moved).ToArray());

			// The first link whose text starts with "Delete" removes the label that was just
			// moved, so only the page's literal remains.
			string deleted = Body(Command(admin, url, "Delete"));
			Assert.Equal(new[] { "Content:Text - Literal" }, Designers(deleted).ToArray());
		}

		[Fact]
		public void TemplateAndThemeSwitch()
		{
			// Creating the empty theme folder in the copy is what makes "Dark" appear as a choice.
			Directory.CreateDirectory(Path.Combine(this.site.Root, "App_Themes", "Dark"));
			HttpClient admin = this.SignedIn();
			// Opening edit mode first checks the page out. The switch request then sets no
			// template and the new theme, and redirects to the plain edit URL.
			admin.GetAsync("/members.aspx?cmspagemode=edit").Wait();
			HttpResponseMessage switched = admin.GetAsync("/members.aspx?cmspagemode=edit&cmstemplate=none&cmstheme=Dark").Result;
			Assert.Equal("/members.aspx?cmspagemode=edit", switched.Headers.Location.OriginalString);
			string page = admin.GetStringAsync("/members.aspx?cmspagemode=edit").Result;
			Assert.Contains("<option value=\"none\">No template</option>", page);
			Assert.Contains("<div class=\"mess\">", page);
			Assert.Contains("<option selected=\"selected\" value=\"Dark\">Dark</option>", page);
			Assert.DoesNotContain("<h3>Content</h3>", page);

			// Switching back to the main template with an empty theme brings the template's
			// content zone back.
			admin.GetAsync("/members.aspx?cmspagemode=edit&cmstemplate=560a8194-7396-43b0-9b78-e6b6548cf5d2&cmstheme=").Wait();
			page = admin.GetStringAsync("/members.aspx?cmspagemode=edit").Result;
			Assert.Contains("<option selected=\"selected\" value=\"560a8194-7396-43b0-9b78-e6b6548cf5d2\">Main</option>", page);
			Assert.Contains("<h3>Content</h3>", page);
		}

		[Fact]
		public void EditModeSelectorIsKeptForTheUser()
		{
			HttpClient admin = this.SignedIn();
			string page = admin.GetStringAsync("/news.aspx?cmspagemode=edit").Result;
			string selector = Regex.Match(page, "name=\"([^\"]+selSkn)\"").Groups[1].Value;
			// Posts the selector as its own event target, together with its new value, as its
			// automatic postback would.
			SiteFixture.PostBack(admin, "/news.aspx?cmspagemode=edit", new Dictionary<string, string> { { "__EVENTTARGET", selector }, { selector, "Classic" } });

			// A fresh sign-in of the same account still gets the chosen mode, so the choice is
			// stored for the user and not for the session.
			page = this.SignedIn().GetStringAsync("/news.aspx?cmspagemode=edit").Result;
			Assert.Contains("<option selected=\"selected\" value=\"Classic\">", page);
			Assert.Matches("OverlayUI.Create\\('[^']+', '[^']+', 'Classic'", page);
		}

		[Fact]
		public void OverlayGivesAControlWithoutContentRoom()
		{
			HttpClient admin = this.SignedIn();
			string page = admin.GetStringAsync("/news.aspx?cmspagemode=edit").Result;
			// The control script marks a control that renders no height; the Overlay stylesheet sizes it.
			string overlay = Regex.Match(page, "href=\"([^\"]+PageEditorOverlay.css)\"").Groups[1].Value;
			Assert.Matches("\\.controlWrapper\\.emptyControl \\{[^}]*min-height", admin.GetStringAsync(overlay).Result);
			bool marks = false;
			// Fetches every script referenced through WebResource.axd, after HTML-decoding its URL
			// from the attribute; the flag is set if any one of them contains the marking code.
			foreach (Match script in Regex.Matches(page, "src=\"(/WebResource.axd[^\"]+)\""))
				marks |= admin.GetStringAsync(WebUtility.HtmlDecode(script.Groups[1].Value)).Result.Contains("el.className += \" emptyControl\"");
			Assert.True(marks);
		}

		[Fact]
		public void DoneChecksInAndPublishesCancelUndoes()
		{
			HttpClient admin = this.SignedIn();
			string url = "/home.aspx?cmspagemode=edit";
			Toolbox(admin, url, "addCtrl", ToolboxKey(admin, url, "HyperLink"), "content", "");
			// Publish checks the page in and makes the hyperlink live; the client below is not
			// signed in and still sees it.
			HttpResponseMessage done = Command(admin, url, "Publish");
			Assert.Equal(HttpStatusCode.Redirect, done.StatusCode);
			Assert.StartsWith("/sitefinity/admin/pages.aspx?select=df719e54-4893-465d-ab34-0ae214a76883&action=saved", done.Headers.Location.OriginalString);
			Assert.Contains("HyperLink1", this.site.Client().GetStringAsync("/home.aspx").Result);

			url = "/hidden.aspx?cmspagemode=edit";
			Toolbox(admin, url, "addCtrl", ToolboxKey(admin, url, "Image"), "content", "");
			// Cancelling drops the staged change: both the edit view and the live page lack the
			// image that was added.
			HttpResponseMessage cancel = Command(admin, url, "Cancel editing");
			Assert.StartsWith("/sitefinity/admin/pages.aspx?select=", cancel.Headers.Location.OriginalString);
			Assert.Equal(new[] { "Content:Text - Literal" }, Designers(admin.GetStringAsync(url).Result).ToArray());
			Assert.DoesNotContain("Content_Image1", this.site.Client().GetStringAsync("/hidden.aspx").Result);
		}

		[Fact]
		public void PreviewShowsAVersionAndLocksNavigation()
		{
			HttpClient admin = this.SignedIn();
			// Publishing twice makes sure a version 2 exists for the preview, whatever earlier
			// tests in the collection did to this page.
			Command(admin, "/news.aspx?cmspagemode=edit", "Publish");
			Command(admin, "/news.aspx?cmspagemode=edit", "Publish");
			// With locknavigation=true, the preview adds the script that removes navigation from
			// the form, and pageversion picks which stored version is shown.
			string page = admin.GetStringAsync("/news.aspx?cmspagemode=preview&pageversion=2&locknavigation=true").Result;
			Assert.Contains("class=\"cmsVersionDetails\"", page);
			Assert.Contains("Version: <span>2</span>", page);
			Assert.Contains("parent.pageHistory.Rollback(&#39;2&#39;)", page);
			Assert.Contains("News text", page);
			Assert.Contains("var form = document.forms[0];", page);
			Assert.Contains("RemoveNavigation();", page);
		}

		[Fact]
		public void TemplateEditAddsToEveryPageOfTheTemplate()
		{
			HttpClient admin = this.SignedIn();
			const string url = "/Main.template.aspx?cmspagemode=edit";
			string page = admin.GetStringAsync(url).Result;
			Assert.Contains("<h3>Header</h3>", page);
			Toolbox(admin, url, "addCtrl", ToolboxKey(admin, url, "Label"), "header", "");
			// Saving the template redirects to the template list. The label then renders in the
			// header of pages that use the template, and the pattern allows any digit in its id.
			HttpResponseMessage done = Command(admin, url, "Save changes");
			Assert.StartsWith("/sitefinity/admin/templates.aspx?select=560a8194-7396-43b0-9b78-e6b6548cf5d2", done.Headers.Location.OriginalString);
			HttpClient visitor = this.site.Client();
			Assert.Matches("<span id=\"ctl00_Header_Label\\d\">", visitor.GetStringAsync("/about.aspx").Result);
			Assert.Matches("<span id=\"ctl00_Header_Label\\d\">", visitor.GetStringAsync("/products/widgets.aspx").Result);
		}

		[Fact]
		public void CopyFromAnotherLanguage()
		{
			HttpClient admin = this.SignedIn();
			string page = admin.GetStringAsync("/about.aspx?cmspagemode=edit").Result;
			// The copy list offers the German version because the fixture's localization added it
			// to the store.
			Assert.Contains("<option value=\"7\">German version</option>", page);
			// Choosing a language id copies that version's content into the staged page and
			// redirects to the plain edit URL; the English text is replaced, not merged.
			HttpResponseMessage copied = admin.GetAsync("/about.aspx?cmspagemode=edit&cmslangid=7").Result;
			Assert.Equal("/about.aspx?cmspagemode=edit", copied.Headers.Location.OriginalString);
			page = admin.GetStringAsync("/about.aspx?cmspagemode=edit").Result;
			Assert.Contains("Ueber Text", page);
			Assert.DoesNotContain("About text", page);
		}
	}
}
