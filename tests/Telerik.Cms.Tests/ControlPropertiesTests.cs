/*
 * Drives the control properties dialog, page publishing, links to pages and control upload of a
 * copied site over HTTP. Before the site starts, ControlsSite adds controls rows to Cms.xml, a
 * user named writer, a permission file and LinkBox.ascx. Tests read a page, collect with Fields
 * what a browser would post, and post it back with Click under a postback target found by regex;
 * Pick, Done, Submit and Publish build on these. One ControlsSite serves every class in the
 * Controls collection, so published, renamed and uploaded changes stay for later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A copy whose "about" page also holds a CmsHyperlink, a DynamicHyperLink, a control of a type
	/// that does not exist and a user control (LinkBox.ascx) with a URL and a page property; "hidden"
	/// holds two links already set to "news", and its draft alone a Label. The "writer" may enter the administration (CmsAccess)
	/// but holds no page rights.
	/// </summary>
	public class ControlsSite : SiteFixture
	{
		/// <summary>
		/// Page ids. About goes into the dialog URLs as sfpageid. News is the page the links
		/// already point to and the one renamed and moved, and Products is its new parent.
		/// </summary>
		public const string About = "b8532931-7df3-48d1-b13a-a0d89ef4d4ba", News = "5be8ebfb-609f-46bc-af13-0c2b7e83f0bc", Products = "42c3ec8a-5451-4f9f-9cf7-676abe3f86eb";

		public ControlsSite() : base(root =>
		{
			string rows = string.Empty;
			// Both owner ids get the same four controls, with ids ending 1 to 4. Control always
			// writes IsAscx false, so the Replace turns it on for the LinkBox row.
			foreach (string owner in new[] { "67ecdc3d-3b23-4a4d-b12e-077c1a17dd9d", "824a8089-36c4-4754-9fec-66065b70fc16" })
				rows += Control("1", owner, "cmsLink", "Telerik.Cms.Web.UI.CmsHyperlink, Telerik.Cms", "Text=To+page")
					+ Control("2", owner, "dynLink", "Telerik.Cms.Web.UI.DynamicHyperLink, Telerik.Cms", "Text=Dynamic")
					+ Control("3", owner, "broken", "No.Such.Control, Nowhere", "")
					+ Control("4", owner, "linkBox", "~/LinkBox.ascx", "").Replace("<IsAscx>false", "<IsAscx>true");
			// These two owner ids get links already aimed at News; only the first of them also
			// gets the Label row below.
			foreach (string owner in new[] { "6d02ff34-68fd-4237-94f4-6c220d7681f5", "a981ecff-df31-4337-84fa-1734b2322860" })
				rows += Control("5", owner, "newsLink", "Telerik.Cms.Web.UI.CmsHyperlink, Telerik.Cms", "Text=News&TargetCmsPageID=" + News)
					+ Control("6", owner, "newsDyn", "Telerik.Cms.Web.UI.DynamicHyperLink, Telerik.Cms", "Text=News&PageId=" + News + "&NavigateUrl=%7e%2fnews.aspx");
			rows += Control("7", "6d02ff34-68fd-4237-94f4-6c220d7681f5", "draftLabel", "System.Web.UI.WebControls.Label, System.Web", "Text=Draft+only");
			PublicSite.Edit(root, "App_Data/Cms.xml", "</Cms>", rows + "<Variables><Name>SecurityRootID</Name><Value>" + EditorSite.RootId + "</Value></Variables></Cms>");
			// The writer is a copy of the visitor's user element under another name, so it signs
			// in with the same password as visitor.
			string visitor = Regex.Match(File.ReadAllText(Path.Combine(root, "App_Data", "Users.xml")), "<user name=\"visitor\"[^>]*/>").Value;
			PublicSite.Edit(root, "App_Data/Users.xml", "</users>", visitor.Replace("\"visitor\"", "\"writer\"") + "<role name=\"writers\"><member>writer</member></role></users>");
			// Permissions.xml is overwritten with one entry: the writers role on the security
			// root.
			File.WriteAllText(Path.Combine(root, "App_Data", "Permissions.xml"), "<permissions><object id=\"" + EditorSite.RootId
				+ "\"><role provider=\"Roles\" role=\"writers\" grant=\"16\" deny=\"0\"/></object></permissions>");
			// The two properties carry WebEditor attributes that choose their editors in the
			// dialog. The control renders Link as its href and Target as its text, which the tree
			// test checks.
			File.WriteAllText(Path.Combine(root, "LinkBox.ascx"), "<%@ Control Language=\"C#\" %><script runat=\"server\">"
				+ "[Telerik.Web.UI.WebEditor(\"Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms\")] public string Link { get; set; }"
				+ "[Telerik.Web.UI.WebEditor(\"Telerik.Cms.Web.UI.UrlTypeEditor, Telerik.Cms\")] public Guid Target { get; set; }"
				+ "</script><a id=\"box\" href=\"<%= Link %>\"><%= Target %></a>");
		})
		{
		}

		/// <summary>
		/// The id is a fixed 35-character prefix plus n, so n must be one digit to make a
		/// 36-character GUID; n is also the ordinal. Properties are HTML-encoded because they sit
		/// inside XML.
		/// </summary>
		private static string Control(string n, string owner, string name, string type, string properties)
		{
			return "<Controls><ID>c0000000-0000-0000-0000-00000000000" + n + "</ID><OwnerID>" + owner + "</OwnerID><ContainerID>Content</ContainerID><Ordinal>"
				+ n + "</Ordinal><Name>" + name + "</Name><TypeName>" + type + "</TypeName><IsAscx>false</IsAscx><Properties>"
				+ WebUtility.HtmlEncode(properties) + "</Properties></Controls>";
		}
	}

	/// <summary>
	/// xUnit creates ControlsSite once for all classes marked Collection("Controls") and runs their
	/// tests one after another.
	/// </summary>
	[CollectionDefinition("Controls")]
	public class ControlsCollection : ICollectionFixture<ControlsSite>
	{
	}

	/// <summary>The control properties dialog with its page pickers, the links to pages, and the control upload.</summary>
	[Collection("Controls")]
	public class ControlPropertiesTests
	{
		private readonly ControlsSite site;

		public ControlPropertiesTests(ControlsSite site)
		{
			this.site = site;
		}

		private HttpClient SignedIn()
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, "/sitefinity/", "admin", "password");
			return client;
		}

		/// <summary>The fields a browser posts: inputs with a name (checked ones only for boxes, empty text boxes empty), selected options.</summary>
		private static Dictionary<string, string> Fields(string page)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(page, "<input [^>]*>"))
			{
				Dictionary<string, string> a = new Dictionary<string, string>();
				foreach (Match m in Regex.Matches(input.Value, "([\\w-]+)=\"([^\"]*)\""))
					a[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
				string type = a.ContainsKey("type") ? a["type"] : "text";
				// Attributes are read only in name="value" form, so a bare checked attribute is
				// not seen. Example: type="checkbox" name="b" checked="checked" with no value
				// posts b=on; a text input without a value posts an empty string; submit and file
				// inputs never post.
				if (a.ContainsKey("name") && type != "submit" && type != "file" && (type != "checkbox" && type != "radio" || a.ContainsKey("checked")))
					fields[a["name"]] = a.ContainsKey("value") ? a["value"] : type == "text" ? string.Empty : "on";
			}
			// Each select takes the first option marked selected after its name, and the pattern
			// needs selected to come before value in the tag.
			foreach (Match select in Regex.Matches(page, "<select name=\"([^\"]+)\".*?<option selected=\"selected\" value=\"([^\"]*)\"", RegexOptions.Singleline))
				fields[select.Groups[1].Value] = WebUtility.HtmlDecode(select.Groups[2].Value);
			return fields;
		}

		/// <summary>Posts the page's form back as a browser does after a click on a postback link.</summary>
		private static string Click(HttpClient client, string url, string page, string target, string argument, params string[] values)
		{
			Dictionary<string, string> fields = Fields(page);
			fields["__EVENTTARGET"] = target;
			fields["__EVENTARGUMENT"] = argument;
			// The extra values are name, value pairs; an odd count throws at values[i + 1].
			for (int i = 0; i < values.Length; i += 2)
				fields[values[i]] = values[i + 1];
			HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		private static string Dialog(string controlId)
		{
			// The single digit matches the control ids ControlsSite writes; sfpageid is always the
			// about page.
			return "/sitefinity/admin/CtrlProps.aspx?sfctrlid=c0000000-0000-0000-0000-00000000000" + controlId + "&sfdefclid=x&sfpageid=" + ControlsSite.About;
		}

		/// <summary>The postback target of the tree (or tab strip) that edits the property.</summary>
		private static string Editor(string page, string property, string kind)
		{
			// The target holds "$p_" plus the property name and ends with kind, so "siteMap" finds
			// the page tree of that property's editor.
			return Regex.Match(page, "__doPostBack\\(&#39;([^&]*\\$p_" + property + "\\$[^&]*" + kind + ")&#39;").Groups[1].Value;
		}

		/// <summary>Picks the page at the tree path ("0.2.0": all pages, third page, its first child), expanding its parents.</summary>
		private static string Pick(HttpClient client, string url, string page, string property, string path)
		{
			string tree = Editor(page, property, "siteMap");
			string[] parts = path.Split('.');
			// Example: "0.2.0" splits into 0, 2, 0; the loop runs once, for i = 2, and expands
			// "e0.2", then "s0.2.0" selects the page. "0.3" expands nothing and only selects.
			for (int i = 2; i < parts.Length; i++)
				page = Click(client, url, page, tree, "e" + string.Join(".", parts, 0, i));
			return Click(client, url, page, tree, "s" + path);
		}

		/// <summary>Clicks the dialog's Done; the dialog then asks the editor to refresh.</summary>
		internal static void Submit(HttpClient client, string url, string page, params string[] values)
		{
			string result = Done(client, url, page, values);
			// A dialog that closes answers with the refresh script and no p_Text field; a dialog
			// shown again would still hold that field.
			Assert.Contains("parent.controlManager.Refresh();", result);
			Assert.DoesNotContain("p_Text", result);
		}

		private static string Done(HttpClient client, string url, string page, params string[] values)
		{
			string target = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"><strong class=\"CmsButRight light\">Done").Groups[1].Value;
			return Click(client, url, page, target, string.Empty, values);
		}

		/// <summary>Publishes the page from the page editor's toolbar.</summary>
		private static void Publish(HttpClient client, string path)
		{
			string url = path + "?cmspagemode=edit";
			string page = client.GetStringAsync(url).Result;
			string target = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"><strong class=\"CmsButRight light\">Publish").Groups[1].Value;
			Assert.Equal(HttpStatusCode.Redirect, client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>(Fields(page)) { ["__EVENTTARGET"] = target, ["__EVENTARGUMENT"] = "" })).Result.StatusCode);
		}

		[Fact]
		public void EditedPropertiesAreSavedAndShownAfterPublishing()
		{
			HttpClient client = this.SignedIn();
			string editor = client.GetStringAsync("/about.aspx?cmspagemode=edit").Result;
			// The edit URL is taken from the EditControl call for the control whose sfdefclid is
			// Text, a Literal.
			string url = WebUtility.HtmlDecode(Regex.Match(editor, "controlManager.EditControl\\(&#39;([^&]+&amp;sfdefclid=Text[^&]*&amp;[^&]+)&#39;").Groups[1].Value);
			Assert.StartsWith("/sitefinity/admin/CtrlProps.aspx?sfctrlid=b0597d5c-f02b-4783-bfe0-7b54869a1d57", url);
			string dialog = client.GetStringAsync(url).Result;
			Assert.Matches("<title>\\s*Text - Literal\\s*</title>", dialog);
			Assert.Contains(">Properties</a>", dialog);
			Assert.Contains("value=\"About text\"", dialog);

			Submit(client, url, dialog, "editor$ctl01$p_Text", "Edited about text");
			// The edit goes to the draft: the live page keeps the old text until Publish.
			Assert.Contains("About text", client.GetStringAsync("/about.aspx").Result);
			Publish(client, "/about.aspx");
			string live = client.GetStringAsync("/about.aspx").Result;
			Assert.Contains("Edited about text", live);
			Assert.DoesNotContain("About text", live);
		}

		[Fact]
		public void WithoutPageRightsSubmitIsRefusedAndNoFilesArePicked()
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, "/sitefinity/", "writer", "visitor1");
			const string draft = "/sitefinity/admin/CtrlProps.aspx?sfctrlid=c0000000-0000-0000-0000-000000000007&sfdefclid=x&sfpageid=e8c3200a-6ec7-44e0-9635-b466f9f8cd25";
			// A published control, one in a page's draft alone, and the template's banner.
			foreach (string url in new[] { Dialog("2"), draft, "/sitefinity/admin/CtrlProps.aspx?sfctrlid=4108bafa-16c8-40b9-acd6-5591479c6725&sfdefclid=x&sfpageid=560a8194-7396-43b0-9b78-e6b6548cf5d2" })
			{
				// In each dialog the writer's Done is refused with the rights message and no
				// refresh script.
				string result = Done(client, url, client.GetStringAsync(url).Result, "editor$ctl01$p_Text", "Refused");
				Assert.Contains("<span>The current user does not have the rights requested.</span>", result);
				Assert.DoesNotContain("parent.controlManager.Refresh();", result);
			}
			HttpClient admin = this.SignedIn();
			// The dynLink text the writer tried to change still reads Dynamic for the admin.
			Assert.Contains(">Dynamic</a>", admin.GetStringAsync("/about.aspx?cmspagemode=edit").Result);

			// A value that the property's converter refuses is shown and nothing is saved.
			string refused = Done(admin, draft, admin.GetStringAsync(draft).Result, "editor$ctl01$p_Text", "Refused", "editor$ctl01$p_TabIndex", "abc");
			// The error span shows the rejected TabIndex value abc, and the dialog stays open; the
			// draft still shows Draft only.
			Assert.Matches("<span>[^<]*abc[^<]*</span>", refused);
			Assert.DoesNotContain("parent.controlManager.Refresh();", refused);
			Assert.Contains(">Draft only</span>", admin.GetStringAsync("/hidden.aspx?cmspagemode=edit").Result);
			// The same draft dialog then saves for the admin, and the editor shows the new text.
			Submit(admin, draft, admin.GetStringAsync(draft).Result, "editor$ctl01$p_Text", "Saved draft");
			Assert.Contains(">Saved draft</span>", admin.GetStringAsync("/hidden.aspx?cmspagemode=edit").Result);

			// The writer's LinkBox dialog still has the URL editor but no Files tab, which the
			// admin does see in PagesArePickedThroughTheTreeEditors.
			string picker = client.GetStringAsync(Dialog("4")).Result;
			Assert.Contains("cmsUrlWebEditor1", picker);
			Assert.DoesNotContain(">Files</a>", picker);
		}

		[Fact]
		public void PagesArePickedThroughTheTreeEditors()
		{
			HttpClient client = this.SignedIn();
			string url = Dialog("1");
			// Going by the assertions below, tree path 0.2.0 is products/widgets; both the
			// CmsHyperlink and the DynamicHyperLink render it after publishing.
			Submit(client, url, Pick(client, url, client.GetStringAsync(url).Result, "TargetCmsPageID", "0.2.0"));

			url = Dialog("2");
			Submit(client, url, Pick(client, url, client.GetStringAsync(url).Result, "PageId", "0.2.0"));

			url = Dialog("4");
			string page = client.GetStringAsync(url).Result;
			Assert.Contains(">Files</a>", page);
			// Both picks run on the same dialog, the second starting from the page the first
			// returned, so one Done saves both: Link "0.3" becomes ~/hidden.aspx and Target "0.1"
			// becomes the about page's id.
			page = Pick(client, url, page, "Link", "0.3");
			Submit(client, url, Pick(client, url, page, "Target", "0.1"));

			Publish(client, "/about.aspx");
			string live = client.GetStringAsync("/about.aspx").Result;
			Assert.Contains("<a href=\"products/widgets.aspx\">To page</a>", live);
			Assert.Contains("<a id=\"ctl00_Content_dynLink\" href=\"products/widgets.aspx\">Dynamic</a>", live);
			Assert.Contains("<a id=\"box\" href=\"~/hidden.aspx\">" + ControlsSite.About + "</a>", live);
		}

		[Fact]
		public void LinksFollowTheirPageWhenItIsRenamedAndMoved()
		{
			HttpClient client = this.site.Client();
			// A client that is not signed in sees both links resolved to News's current URL before
			// the change.
			string live = client.GetStringAsync("/hidden.aspx").Result;
			Assert.Contains("<a href=\"news.aspx\">News</a>", live);
			Assert.Contains("<a id=\"ctl00_Content_newsDyn\" href=\"news.aspx\">News</a>", live);

			using (AdminTabs admin = new AdminTabs(this.site))
			{
				// Renames News to updates, selects it and posts its move with the News and
				// Products ids. The links then resolve to products/updates.aspx without being
				// edited themselves.
				AdminPagesTests.Save(admin, ControlsSite.News, "PageName", "updates");
				AdminPagesTests.Select(admin, ControlsSite.News);
				admin.Post(AdminPagesTests.Panel + "ctl01", "", AdminPagesTests.Panel + "ctl00", ControlsSite.News + "," + ControlsSite.Products);
			}
			live = client.GetStringAsync("/hidden.aspx").Result;
			Assert.Contains("<a href=\"products/updates.aspx\">News</a>", live);
			Assert.Contains("<a id=\"ctl00_Content_newsDyn\" href=\"products/updates.aspx\">News</a>", live);
		}

		[Fact]
		public void AControlThatFailsToLoadIsShownAsItsError()
		{
			HttpResponseMessage response = this.site.Client().GetAsync("/about.aspx").Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			string live = response.Content.ReadAsStringAsync().Result;
			// The missing type renders as a span with its type name, while the template and the
			// other controls still render and the status is OK.
			Assert.Contains("<span>No.Such.Control, Nowhere</span>", live);
			Assert.Contains("Template banner", live);
			Assert.Contains("To page</a>", live);
		}

		private static HttpResponseMessage Upload(HttpClient client, bool ascx, string file, byte[] content, params string[] values)
		{
			const string url = "/sitefinity/admin/UploadControls.aspx";
			string page = client.GetStringAsync(url).Result;
			// The first Upload button posts the ascx form and the second the DLL form; the radio
			// value and the file part's name follow the same choice.
			MatchCollection buttons = Regex.Matches(page, "name=\"(uploader\\$ctl\\d+)\" value=\"Upload\"");
			MultipartFormDataContent form = new MultipartFormDataContent();
			Dictionary<string, string> fields = Fields(page);
			fields["uploader$controlType"] = ascx ? "rbUploadAscx" : "rbUploadDLL";
			fields[buttons[ascx ? 0 : 1].Groups[1].Value] = "Upload";
			for (int i = 0; i < values.Length; i += 2)
				fields[values[i]] = values[i + 1];
			foreach (KeyValuePair<string, string> field in fields)
				form.Add(new StringContent(field.Value), field.Key);
			form.Add(new ByteArrayContent(content), ascx ? "uploader$UploadASCX$file0" : "uploader$UploadDLL$file0", file);
			// Result wraps a dropped connection in AggregateException; null tells Answered there
			// is no answer to check.
			try
			{
				return client.PostAsync(url, form).Result;
			}
			catch (AggregateException)
			{
				// The restart closed the connection while the answer came.
				return null;
			}
		}

		[Fact]
		public void UploadedControlsJoinTheToolbox()
		{
			HttpClient client = this.SignedIn();
			string dir = Path.Combine(Path.GetTempPath(), "upl-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "Shout.cs"), "namespace UplTest { public class Shout : System.Web.UI.WebControls.Label { } }");
			// Builds a Label subclass into UplTest.dll in a temporary folder, to upload as a DLL.
			Process.Start(new ProcessStartInfo("mcs", "-t:library -r:System.Web.dll -out:UplTest.dll Shout.cs") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();

			Answered(Upload(client, true, "greeting.ascx", System.Text.Encoding.UTF8.GetBytes("<%@ Control Language=\"C#\" %><b>Hello</b>"),
				"uploader$ControlName", "Greeting", "uploader$CategoryName", "My Stuff"));
			// Waits until Greeting is listed, which covers the restart after the first upload,
			// before sending the DLL.
			Toolbox(client, "Greeting");
			Answered(Upload(client, false, "UplTest.dll", File.ReadAllBytes(Path.Combine(dir, "UplTest.dll"))));
			Directory.Delete(dir, true);

			// The space in the category name becomes an underscore in the folder name.
			Assert.True(File.Exists(Path.Combine(this.site.Root, "UserControls", "My_Stuff", "greeting.ascx")));
			Assert.True(File.Exists(Path.Combine(this.site.Root, "bin", "UplTest.dll")));
			string config = File.ReadAllText(Path.Combine(this.site.Root, "web.config"));
			Assert.Contains("<add name=\"Greeting\" section=\"My Stuff\" url=\"~/UserControls/My_Stuff/greeting.ascx\" />", config);
			// The DLL's type is registered with an empty section and its assembly-qualified name,
			// and the provider's dataFile attribute survives the rewrite of web.config.
			Assert.Contains("<add name=\"Shout\" section=\"\" type=\"UplTest.Shout,UplTest, Version=0.0.0.0", config);
			Assert.Contains("dataFile=\"~/App_Data/Cms.xml\"", config);
			// Greeting stays listed once Shout has joined it.
			Assert.Matches("controlId=\"[^\"]+\"[^>]*>Greeting<", Toolbox(client, "Shout"));
		}

		/// <summary>
		/// The upload's answer: the restart that its change to web.config or bin causes may end the
		/// request (an empty body, a page or an error cut short); when the dialog answers whole, the
		/// toolbox is to refresh.
		/// </summary>
		private static void Answered(HttpResponseMessage response)
		{
			if (response == null)
				return;
			string result = response.Content.ReadAsStringAsync().Result;
			// Only a whole 200 page is checked; an empty or cut-off body passes.
			if (response.StatusCode == HttpStatusCode.OK && result.TrimEnd().EndsWith("</html>"))
				Assert.True(result.Contains("parent.toolbox.RefreshNeeded = true;"), "upload answered: " + result);
		}

		/// <summary>
		/// The page editor once its toolbox lists the control: the site reads the list again when it
		/// has restarted for the changed web.config or bin, and the host loses a request that comes
		/// in while it restarts.
		/// </summary>
		private static string Toolbox(HttpClient client, string name)
		{
			// Retries every second for up to three minutes, with each request capped at ten
			// seconds; requests cut off by a restart throw AggregateException and are retried.
			for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
			{
				try
				{
					using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
					{
						string page = client.GetAsync("/hidden.aspx?cmspagemode=edit", timeout.Token).Result.Content.ReadAsStringAsync().Result;
						if (Regex.IsMatch(page, "controlId=\"[^\"]+\"[^>]*>" + name + "<"))
							return page;
					}
				}
				catch (AggregateException)
				{
				}
				// Fails once the deadline passes without the name showing.
				Assert.True(DateTime.Now < end, name + " is not in the toolbox");
			}
		}
	}
}
