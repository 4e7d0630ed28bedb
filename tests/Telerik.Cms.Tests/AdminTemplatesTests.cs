/*
 * Drives the admin templates screen over HTTP against the Templates collection's own site copy.
 * Each test signs in and fetches the screen. It then replays the ASP.NET postbacks the page's
 * links and buttons would send, and checks the returned HTML and the master files under
 * App_Master. Post carries each page's hidden fields into the next request, so every postback
 * builds on the previous response. Event is a link click, Link finds a template's postback target
 * in the list, and Upload chains opening the uploader with pressing its button. All tests share
 * one site, so templates one test adds stay there for the others.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>A site copy of its own for the templates screen, whose tests change the templates.</summary>
	public class TemplatesSiteFixture : SiteFixture
	{
	}

	/// <summary>
	/// xUnit creates one TemplatesSiteFixture for every test marked [Collection("Templates")], runs
	/// those tests one after another, and disposes the fixture after the last one.
	/// </summary>
	[CollectionDefinition("Templates")]
	public class TemplatesCollection : ICollectionFixture<TemplatesSiteFixture>
	{
	}

	/// <summary>
	/// The templates screen (Templates.aspx) over HTTP, signed in as admin, driving the postbacks its
	/// links send; the store's template "Main" (Site.master) is used by seven pages.
	/// </summary>
	[Collection("Templates")]
	public class AdminTemplatesTests
	{
		/// <summary>
		/// The screen is both the sign-in return URL and the page fetched fresh before most
		/// postback chains.
		/// </summary>
		private const string Screen = "/sitefinity/admin/Templates.aspx";
		/// <summary>
		/// The template's id: it is appended to the list's tmpList$ prefix to form its link's
		/// postback target, and it is passed as ?select= to preselect it.
		/// </summary>
		private const string Main = "560a8194-7396-43b0-9b78-e6b6548cf5d2";
		/// <summary>
		/// Naming-container prefix of the template list: targets such as uploadMaster,
		/// duplicateButton and deleteButton are this prefix plus the control id.
		/// </summary>
		private const string List = "ctl00$Content$templateList$ctl00$ctl00$";
		/// <summary>
		/// Naming-container prefix of the upload form: templateName, uploadButton and the file
		/// input are named from it.
		/// </summary>
		private const string Uploader = "ctl00$Content$templateEditor$ctl00$ctl00$ctl00$";
		/// <summary>
		/// The uploaded master's text; UploadedMasterBecomesTemplate... compares the saved file
		/// with it exactly.
		/// </summary>
		private const string Master = "<%@ Master Language=\"C#\" %><html><head runat=\"server\"><title></title></head><body><form id=\"f\" runat=\"server\">"
			+ "<asp:ContentPlaceHolder ID=\"Content\" runat=\"server\" /></form></body></html>";
		private readonly SiteFixture site;

		public AdminTemplatesTests(TemplatesSiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Each call returns a new client with its own cookie container, so tests do not share a
		/// session; signing in stores the auth cookie in that container.
		/// </summary>
		private HttpClient SignedIn()
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, Screen, "admin", "password");
			return client;
		}

		/// <summary>Posts the form of <paramref name="page"/> back with its hidden fields, the given ones and an optional file.</summary>
		private static string Post(HttpClient client, string page, IDictionary<string, string> fields, string fileField = null, string fileName = null, string file = null)
		{
			// Given fields win over the page's hidden fields, so __EVENTTARGET and __EVENTARGUMENT
			// replace whatever the page held.
			Dictionary<string, string> form = SiteFixture.Form(page, fields);
			// The action attribute is HTML-encoded in the markup, for example &amp; in a query
			// string, so it is decoded first; it is relative, hence the admin folder prefix below.
			string url = WebUtility.HtmlDecode(Regex.Match(page, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value);
			HttpContent content = new FormUrlEncodedContent(form);
			// A file cannot go in a url-encoded body, so every field is resent as a string part of
			// a multipart body.
			if (fileField != null)
			{
				MultipartFormDataContent multipart = new MultipartFormDataContent();
				foreach (KeyValuePair<string, string> field in form)
					multipart.Add(new StringContent(field.Value), field.Key);
				// The text goes up as UTF-8 bytes under the input's name with the file name, the
				// way a browser sends a chosen file.
				multipart.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(file)), fileField, fileName);
				content = multipart;
			}
			HttpResponseMessage response = client.PostAsync("/sitefinity/admin/" + url, content).Result;
			string body = response.Content.ReadAsStringAsync().Result;
			// Any status other than 200 fails the test with the body as its message; the client
			// does not follow redirects, so a redirect fails here too.
			Assert.True(response.StatusCode == HttpStatusCode.OK, body);
			return body;
		}

		/// <summary>
		/// Equivalent to the browser running __doPostBack(target, '') from a link.
		/// </summary>
		private static string Event(HttpClient client, string page, string target)
		{
			return Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", string.Empty } });
		}

		/// <summary>The postback target of the template's link in the list.</summary>
		private static string Link(string page, string name)
		{
			// In the markup the quotes inside doPostBack are written as &#39;, and the id after
			// tmpList$ has 36 characters. The anchor text must equal the name exactly. When no
			// link matches, the result is an empty string, which the tests use to assert that a
			// template is gone.
			return Regex.Match(page, "__doPostBack\\(&#39;(" + Regex.Escape(List) + "tmpList\\$[0-9a-f-]{36})&#39;,&#39;&#39;\\)\">" + Regex.Escape(name) + "<").Groups[1].Value;
		}

		private string Upload(HttpClient client, string name, string fileName)
		{
			// Opens the uploader from a fresh copy of the screen, then posts its button on the
			// page that comes back, with the name and file.
			string page = Event(client, client.GetStringAsync(Screen).Result, List + "uploadMaster");
			return Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", Uploader + "uploadButton" }, { "__EVENTARGUMENT", string.Empty }, { Uploader + "templateName", name } },
				Uploader + "masterPageUploader$file0", fileName, Master);
		}

		[Fact]
		public void UploadedMasterBecomesTemplateAndUploadWithoutFileIsRefused()
		{
			using (HttpClient client = this.SignedIn())
			{
				string page = this.Upload(client, "Uploaded", "Uploaded.master");
				Assert.Contains("The files were uploaded.", page);
				Assert.NotEmpty(Link(page, "Uploaded"));
				Assert.Equal(Master, File.ReadAllText(Path.Combine(this.site.Root, "App_Master", "Uploaded.master")));

				page = Event(client, client.GetStringAsync(Screen).Result, List + "uploadMaster");
				// No file field is given, so this is a url-encoded post without any upload.
				page = Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", Uploader + "uploadButton" }, { "__EVENTARGUMENT", string.Empty }, { Uploader + "templateName", "Empty" } });
				Assert.Contains("Select a master page to upload.", page);
				Assert.Empty(Link(page, "Empty"));

				// A refused name leaves no file behind, so the same file goes up under another name.
				Assert.Contains("A template with this name already exists.", this.Upload(client, "Uploaded", "Retry.master"));
				// The refused upload must not have written Retry.master; otherwise the next upload
				// of that file would clash on disk.
				Assert.False(File.Exists(Path.Combine(this.site.Root, "App_Master", "Retry.master")));
				Assert.NotEmpty(Link(this.Upload(client, "Retry", "Retry.master"), "Retry"));
			}
		}

		[Fact]
		public void GridCountsAndLinksPagesAndSelectedTemplateIsPreviewed()
		{
			using (HttpClient client = this.SignedIn())
			{
				string page = client.GetStringAsync(Screen).Result;
				Assert.Contains("_GridView1\"", page);
				Assert.Contains("<td>Site.master</td><td>No theme</td>", page);
				Assert.Contains(">7 pages use this template</span>", page);
				Assert.Contains("href=\"pages.aspx?select=b8532931-7df3-48d1-b13a-a0d89ef4d4ba\">about</a>", page);

				page = Event(client, page, List + "tmpList$" + Main);
				Assert.Matches("<iframe id=\"[^\"]*_viewport\" [^>]*src=\"/[^\"/]+\\.template\\.aspx\\?cmspagemode=preview&amp;locknavigation=true\"", page);
				Assert.Matches("<a id=\"[^\"]*_editPage\" class=\"CmsButLeft dark\" href=\"[^\"]+\\.template\\.aspx\\?cmspagemode=edit\"", page);
				// Posts the editor's tab strip with argument 1; the response must still show the
				// usage count.
				page = Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", "ctl00$Content$templateEditor$tabStrip1" }, { "__EVENTARGUMENT", "1" } });
				Assert.Contains(">7 pages use this template</span>", page);
			}
		}

		[Fact]
		public void PropertiesRefuseNameInUseAndSaveNewName()
		{
			using (HttpClient client = this.SignedIn())
			{
				// With Main preselected, duplicating proposes a name of the form "Copy(n) of …".
				// That name is read from the name box and used below as a name that is already
				// taken.
				string page = Event(client, client.GetStringAsync(Screen + "?select=" + Main).Result, List + "duplicateButton");
				string copy = Regex.Match(page, "value=\"(Copy\\(\\d+\\) of [^\"]+)\" name=\"" + Regex.Escape(List) + "tmpList\\$templateNameTxt\"").Groups[1].Value;
				Assert.NotEmpty(copy);

				page = Event(client, client.GetStringAsync(Screen).Result, List + "tmpList$" + Main);
				page = Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", "ctl00$Content$templateEditor$tabStrip1" }, { "__EVENTARGUMENT", "1" } });
				// The name field and the save button are found by their suffixes, because the test
				// does not fix their prefixes.
				string name = Regex.Match(page, "name=\"([^\"]+\\$PageName)\"").Groups[1].Value;
				string save = Regex.Match(page, "__doPostBack\\(&#39;([^&]+\\$saveButton)&#39;").Groups[1].Value;
				// The refused save and the accepted one are both posted from the same properties
				// page, not from the refusal's response.
				string refused = Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", save }, { "__EVENTARGUMENT", string.Empty }, { name, copy } });
				Assert.Contains("A template with the same name already exists.", refused);

				page = Post(client, page, new Dictionary<string, string> { { "__EVENTTARGET", save }, { "__EVENTARGUMENT", string.Empty }, { name, "Base layout" } });
				Assert.Contains("<h1>Base layout</h1>", page);
				// After the rename, the link still targets Main's id: renaming keeps the
				// template's identity.
				Assert.Equal(List + "tmpList$" + Main, Link(page, "Base layout"));
				Assert.Contains("<span id=\"ctl00_Header_Banner\">Template banner</span>", client.GetStringAsync("/about.aspx").Result);
			}
		}

		[Fact]
		public void DuplicateIsRenamedAndDeleteRemovesUnusedMaster()
		{
			using (HttpClient client = this.SignedIn())
			{
				string page = Event(client, client.GetStringAsync(Screen + "?select=" + Main).Result, List + "duplicateButton");
				Assert.Matches("value=\"Copy\\(\\d+\\) of [^\"]+\" name=\"" + Regex.Escape(List) + "tmpList\\$templateNameTxt\"", page);
				// The OK submit button is pressed by sending its name and value with the new name.
				page = Post(client, page, new Dictionary<string, string> { { List + "tmpList$templateNameTxt", "Layout B" }, { List + "tmpList$ctl00", "OK" } });
				Assert.Matches("class=\"sel\" [^>]*>Layout B</a>", page);

				page = this.Upload(client, "Gone", "Gone.master");
				string master = Path.Combine(this.site.Root, "App_Master", "Gone.master");
				// An extra file next to the master, so the test can check that deleting the
				// template removes it too.
				File.WriteAllText(master + ".cs", "//");
				page = Event(client, page, Link(page, "Gone"));
				page = Event(client, page, List + "deleteButton");
				Assert.Empty(Link(page, "Gone"));
				Assert.False(File.Exists(master));
				Assert.False(File.Exists(master + ".cs"));
				// Deleting another template must leave Site.master in place.
				Assert.True(File.Exists(Path.Combine(this.site.Root, "App_Master", "Site.master")));
			}
		}

		[Fact]
		public void GridDeleteRemovesUnusedMaster()
		{
			using (HttpClient client = this.SignedIn())
			{
				this.Upload(client, "Zed", "Zed.master");
				string page = client.GetStringAsync(Screen).Result;
				// With Singleline, .*? can span the lines from Zed's cell to the nearest cmdDelete
				// postback after it.
				string delete = Regex.Match(page, ">Zed</a></td>.*?__doPostBack\\(&#39;([^&]+\\$cmdDelete)&#39;", RegexOptions.Singleline).Groups[1].Value;
				page = Event(client, page, delete);
				Assert.Contains("The template was deleted.", page);
				Assert.Empty(Link(page, "Zed"));
				Assert.False(File.Exists(Path.Combine(this.site.Root, "App_Master", "Zed.master")));
			}
		}

		[Fact]
		public void LibraryPickCopiesMasterClearedAndNamesCopies()
		{
			using (HttpClient client = this.SignedIn())
			{
				string library = Event(client, client.GetStringAsync(Screen).Result, List + "templatesLibrary");
				Assert.Contains("<h3 class=\"templateName\">TwoColumns.master</h3>", library);
				Assert.Contains("PreviewMaster.aspx?masterPageFile=TwoColumns.master", library);
				// Takes the postback target of the first item in the library list.
				string select = Regex.Match(library, "__doPostBack\\(&#39;([^&]+\\$templateLibrary\\$ctl\\d+)&#39;").Groups[1].Value;

				string page = Event(client, library, select);
				Assert.Contains("The template TwoColumns was added.", page);
				Assert.Contains("href=\"/TwoColumns.template.aspx?cmspagemode=edit\"", page);
				string copied = File.ReadAllText(Path.Combine(this.site.Root, "App_Master", "TwoColumns.master"));
				Assert.Contains("<asp:ContentPlaceHolder ID=\"Content\" runat=\"server\"></asp:ContentPlaceHolder>", copied);
				Assert.Contains("<h1>Site name</h1>", client.GetStringAsync("/sitefinity/admin/PreviewMaster.aspx?masterPageFile=TwoColumns.master").Result);

				// The copy's form holds a placeholder as its second child: the editor's postbacks work on it.
				const string edit = "/TwoColumns.template.aspx?cmspagemode=edit";
				// Through the editor helpers, a Label from the toolbox is added to the "side"
				// placeholder of the copied template, and its id is read from the AddControl
				// script.
				string added = EditorTests.Toolbox(client, edit, "addCtrl", EditorTests.ToolboxKey(client, edit, "Label"), "side", "").Content.ReadAsStringAsync().Result;
				string id = Regex.Match(added, "controlManager.AddControl\\('[^']*', '[^']*', 0, '([^']*)', 'Side'\\)").Groups[1].Value;
				// Moves the label to the header at position 0; the expected order puts it before
				// the header's literal.
				string moved = EditorTests.Toolbox(client, edit, "moveCtrl", id, "header", "0").Content.ReadAsStringAsync().Result;
				Assert.Equal(new[] { "Header:Label1 - Label", "Header:LiteralControl", "Content:LiteralControl" }, EditorTests.Designers(moved).ToArray());
				Assert.DoesNotContain("Header:Label1 - Label", EditorTests.Designers(EditorTests.Command(client, edit, "Delete").Content.ReadAsStringAsync().Result));
				// Saving in the editor answers with a redirect rather than a page.
				Assert.Equal(HttpStatusCode.Redirect, EditorTests.Command(client, edit, "Save changes").StatusCode);

				// Picking the same item again from the earlier library page adds a second copy
				// named Copy(1) of TwoColumns.
				page = Event(client, library, select);
				Assert.Contains("The template Copy(1) of TwoColumns was added.", page);
				Assert.NotEmpty(Link(page, "Copy(1) of TwoColumns"));
			}
		}

		[Fact]
		public void LibraryShowsItemsWithoutThumbnailUnderMono()
		{
			using (HttpClient client = this.SignedIn())
			{
				string library = Event(client, client.GetStringAsync(Screen).Result, List + "templatesLibrary");
				// The library item shows the default thumbnail, and no bitmap thumbnail is written
				// to disk.
				Assert.Contains("<img src=\"../../App_Master/Library/Thumbs/Default.gif\" />", library);
				Assert.False(File.Exists(Path.Combine(this.site.Root, "App_Master", "Library", "Thumbs", "TwoColumns.bmp")));
				Assert.Equal(HttpStatusCode.OK, client.GetAsync(Screen).Result.StatusCode);
			}
		}
	}
}
