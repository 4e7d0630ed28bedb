/*
 * Builds a copy of the site with page workflow turned on and three roles, then moves pages through
 * check-in, sending for approval, approving or declining, and publishing. The commands are run
 * both from the page editor's workflow menu and from the all-pages grid. The helpers read postback
 * targets, hidden fields and grid rows out of the returned HTML with regular expressions, then
 * post the WebForms form back the way a browser would. All tests share one WorkflowSite through
 * the "Workflow" collection, so a page's workflow state stays for later tests. The last test
 * forces an application restart and reads the state back.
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
	/// A copy with allowPageWorkflow="true", its pages stored without a workflow id, and three users
	/// who sign in with the visitor's password: "author" (Modify), "approver" (Approve) and
	/// "publisher" (Publish) on the page root, each with access to the administration.
	/// </summary>
	public class WorkflowSite : SiteFixture
	{
		/// <summary>
		/// Written both as SecurityRootID in Cms.xml and as the id of the global permissions
		/// object, so both places must hold the same value.
		/// </summary>
		public const string RootId = "0e6a9a3c-1d5e-4a8e-9d2e-3f0c5b8e7a11";

		/// <summary>
		/// The lambda receives the copy's root folder and rewrites its configuration files.
		/// </summary>
		public WorkflowSite() : base(root =>
		{
			PublicSite.Edit(root, "web.config", "allowPageWorkflow=\"false\"", "allowPageWorkflow=\"true\"");
			// The closing </Cms> tag is replaced, which inserts the Variables element just before
			// it.
			PublicSite.Edit(root, "App_Data/Cms.xml", "</Cms>", "<Variables><Name>SecurityRootID</Name><Value>" + RootId + "</Value></Variables></Cms>");
			string users = File.ReadAllText(Path.Combine(root, "App_Data", "Users.xml"));
			// The visitor's element is copied so that each new user signs in with the visitor's
			// password.
			string visitor = Regex.Match(users, "<user name=\"visitor\"[^>]*/>").Value;
			string added = string.Empty, global = string.Empty, pages = string.Empty;
			// Each pair holds a user name and the grant value its role gets on the page object.
			foreach (string[] user in new[] { new[] { "author", "261" }, new[] { "approver", "65" }, new[] { "publisher", "129" } })
			{
				// For "author", this gives the visitor element renamed to "author" plus a role
				// "authors" that has author as its member.
				added += visitor.Replace("\"visitor\"", "\"" + user[0] + "\"") + "<role name=\"" + user[0] + "s\"><member>" + user[0] + "</member></role>";
				// Every role gets the same grant on the security root object, while the per-role
				// value from the pair goes to the page object.
				global += "<role provider=\"Roles\" role=\"" + user[0] + "s\" grant=\"16\" deny=\"0\"/>";
				pages += "<role provider=\"Roles\" role=\"" + user[0] + "s\" grant=\"" + user[1] + "\" deny=\"0\"/>";
			}
			PublicSite.Edit(root, "App_Data/Users.xml", "</users>", added + "</users>");
			// Permissions.xml is replaced as a whole, so only these two objects carry permissions.
			File.WriteAllText(Path.Combine(root, "App_Data", "Permissions.xml"), "<permissions><object id=\"" + RootId + "\">" + global
				+ "</object><object id=\"8840e42e-ea15-4f38-89d9-69625b759a54\">" + pages + "</object></permissions>");
		})
		{
		}
	}

	[CollectionDefinition("Workflow")]
	public class WorkflowCollection : ICollectionFixture<WorkflowSite>
	{
	}

	/// <summary>Pages going through the approval workflow: check-in, the commands, the grid, a restart.</summary>
	[Collection("Workflow")]
	public class WorkflowTests
	{
		private readonly WorkflowSite site;

		public WorkflowTests(WorkflowSite site)
		{
			this.site = site;
		}

		/// <summary>
		/// Each call makes a new client, signs in through /sitefinity/ with the shared password,
		/// and leaves the cookie on that client.
		/// </summary>
		private HttpClient SignedIn(string user)
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, "/sitefinity/", user, "visitor1");
			return client;
		}

		/// <summary>Adds a Label to the page's content in the editor and saves it, as toolbox.js and the toolbar do.</summary>
		private static HttpResponseMessage CheckIn(HttpClient client, string page)
		{
			string url = page + "?cmspagemode=edit";
			string html = client.GetStringAsync(url).Result;
			// The prefix ends in '$' and is read from the "sel" field; it is used to name every
			// other field of the add-control postback.
			string prefix = Regex.Match(html, "name=\"([^\"]+\\$)sel\"").Groups[1].Value;
			string label = Regex.Match(html, "controlId=\"([^\"]+)\"[^>]*>Label<").Groups[1].Value;
			// Picks the Label tool, aims it at the "content" zone and presses Add.
			SiteFixture.PostBack(client, url, new Dictionary<string, string>
			{
				{ prefix + "sel", label }, { prefix + "addCtrl_zns", "content" }, { prefix + "tIdx", "" }, { prefix + "addCtrl", "Add" }
			});
			// The page is loaded again so the target of the Save changes link can be read after
			// the control was added.
			html = client.GetStringAsync(url).Result;
			// &#39; is the HTML-encoded apostrophe; the first __doPostBack argument of the link
			// whose strong text is "Save changes" becomes the event target.
			string target = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"><strong[^>]*>Save changes").Groups[1].Value;
			// On success this is a redirect to the page's admin view with action=saved.
			return SiteFixture.PostBack(client, url, new Dictionary<string, string> { { "__EVENTTARGET", target } });
		}

		/// <summary>The page's view in the page editor, with the workflow commands the user is offered.</summary>
		private static string Viewer(HttpClient client, string pageId, out List<string> commands)
		{
			string html = client.GetStringAsync(Admin + pageId).Result;
			commands = new List<string>();
			// A target ending in $workflow$Name yields Name; the commands keep the order in which
			// they appear in the HTML.
			foreach (Match m in Regex.Matches(html, "__doPostBack\\(&#39;[^&]*\\$workflow\\$(\\w+)&#39;"))
				commands.Add(m.Groups[1].Value);
			return html;
		}

		/// <summary>Clicks the workflow menu's command in the page's view.</summary>
		private static string Run(HttpClient client, string pageId, string command)
		{
			string html = client.GetStringAsync(Admin + pageId).Result;
			// The command name goes into the pattern as it is, so only plain word names like
			// Approve match.
			string target = Regex.Match(html, "__doPostBack\\(&#39;([^&]*\\$workflow\\$" + command + ")&#39;").Groups[1].Value;
			Assert.NotEmpty(target);
			HttpResponseMessage response = SiteFixture.PostBack(client, Admin + pageId, new Dictionary<string, string> { { "__EVENTTARGET", target } });
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Posts the form of the page the browser holds, with its hidden fields and the given ones.</summary>
		private static string Post(HttpClient client, string html, IDictionary<string, string> fields)
		{
			Dictionary<string, string> form = SiteFixture.Form(html, fields);
			// The form is posted to pages.aspx with no select query.
			HttpResponseMessage response = client.PostAsync(Pages, new FormUrlEncodedContent(form)).Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Clicks the all-pages grid's link with the text (a status filter or a workflow command).</summary>
		private static string Click(HttpClient client, string html, string text, IDictionary<string, string> fields = null)
		{
			// The link text is matched literally between ">" and "<".
			string target = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">" + text + "<").Groups[1].Value;
			Assert.NotEmpty(target);
			// The caller's fields are copied, and null becomes an empty set; a caller field named
			// __EVENTTARGET would make the initializer's Add throw.
			return Post(client, html, new Dictionary<string, string>(fields ?? new Dictionary<string, string>()) { { "__EVENTTARGET", target } });
		}

		/// <summary>The grid's rows by page name: the name of the row's check box and the status shown.</summary>
		private static Dictionary<string, string[]> Rows(string html)
		{
			Dictionary<string, string[]> rows = new Dictionary<string, string[]>();
			// Splitting on "<tr" leaves at most one row in each piece.
			foreach (string row in html.Split(new[] { "<tr" }, StringSplitOptions.None))
			{
				// Group 1 is the check box name ending in $rowCheck, group 2 is the last word of
				// the link text, and group 3 is the cell that follows three more cells. A row with
				// "…$rowCheck", link "about", three cells and then "Draft" gives rows["about"] = {
				// that name, "Draft" }.
				Match m = Regex.Match(row, "name=\"([^\"]+\\$rowCheck)\".*?(\\w+)</a></td>(?:<td>[^<]*</td>){3}<td>([^<]*)</td>", RegexOptions.Singleline);
				if (m.Success)
					rows[m.Groups[2].Value] = new[] { m.Groups[1].Value, m.Groups[3].Value };
			}
			return rows;
		}

		/// <summary>
		/// A page id appended to Admin opens that page's view in the editor.
		/// </summary>
		private const string Pages = "/sitefinity/admin/pages.aspx", Admin = Pages + "?select=";
		private const string Home = "df719e54-4893-465d-ab34-0ae214a76883", About = "b8532931-7df3-48d1-b13a-a0d89ef4d4ba",
			Hidden = "e8c3200a-6ec7-44e0-9635-b466f9f8cd25";

		[Fact]
		public void CheckInLeavesThePageUnpublished()
		{
			HttpClient author = this.SignedIn("author");
			HttpResponseMessage saved = CheckIn(author, "/home.aspx");
			// Saving redirects to the page's view in the editor.
			Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
			Assert.StartsWith(Admin + Home + "&action=saved", saved.Headers.Location.OriginalString);
			Assert.Equal("Draft", Rows(author.GetStringAsync(Pages).Result)["home"][1]);
			// An anonymous client sees the live page, which would contain Label1 only if the
			// checked-in Label had gone live.
			string live = this.site.Client().GetStringAsync("/home.aspx").Result;
			Assert.Contains("Welcome home", live);
			Assert.DoesNotContain("Label1", live);
		}

		[Fact]
		public void EachStepIsOfferedToTheUserWithItsRight()
		{
			HttpClient author = this.SignedIn("author"), approver = this.SignedIn("approver"), publisher = this.SignedIn("publisher");
			string saved = CheckIn(author, "/about.aspx").Headers.Location.OriginalString;
			List<string> commands;
			// The saved URL minus the Admin prefix is passed on, so Viewer requests that exact
			// URL. Whitespace is collapsed so that ".*" can cross line breaks in the message.
			Assert.Matches("saved as a draft.*\\$workflow\\$SendForApproval.*<span>or</span>", Regex.Replace(Viewer(author, saved.Substring(Admin.Length), out commands), "\\s+", " "));
			Viewer(approver, About, out commands);
			// The approver is offered nothing until the page has been sent.
			Assert.Empty(commands);
			Viewer(author, About, out commands);
			Assert.Equal(new[] { "SendForApproval" }, commands);
			Assert.Contains("This page waits for approval.", Run(author, About, "SendForApproval"));

			Viewer(author, About, out commands);
			Assert.Empty(commands);
			Viewer(approver, About, out commands);
			// Approve comes before Decline in the HTML.
			Assert.Equal(new[] { "Approve", "Decline" }, commands);
			Assert.Contains("This page is approved and waits to be published.", Run(approver, About, "Approve"));

			Viewer(approver, About, out commands);
			Assert.Empty(commands);
			Viewer(publisher, About, out commands);
			Assert.Equal(new[] { "Publish" }, commands);
			// The live page stays unchanged until it is published.
			Assert.DoesNotContain("Label1", this.site.Client().GetStringAsync("/about.aspx").Result);
			Assert.Contains("This page is published.", Run(publisher, About, "Publish"));
			Assert.Contains("Label1", this.site.Client().GetStringAsync("/about.aspx").Result);
			// Publishing ends the workflow: nobody is offered a step, in the view or in the grid.
			foreach (HttpClient user in new[] { author, approver, publisher })
			{
				Viewer(user, About, out commands);
				Assert.Empty(commands);
				// Filters the grid to published pages and requires that no workflow action targets
				// remain.
				Assert.DoesNotContain("workflowActions$", Click(user, user.GetStringAsync(Pages).Result, "Published"));
			}

			CheckIn(author, "/hidden.aspx");
			Run(author, Hidden, "SendForApproval");
			Assert.Contains("This page was declined.", Run(approver, Hidden, "Decline"));
			Viewer(author, Hidden, out commands);
			Assert.Empty(commands);
			// A declined page never goes live.
			Assert.DoesNotContain("Label1", this.site.Client().GetStringAsync("/hidden.aspx").Result);
			// The next check-in starts the approval again.
			CheckIn(author, "/hidden.aspx");
			Viewer(author, Hidden, out commands);
			Assert.Equal(new[] { "SendForApproval" }, commands);
		}

		[Fact]
		public void GridFiltersByStatusAndRunsACommandOnCheckedRows()
		{
			HttpClient author = this.SignedIn("author");
			CheckIn(author, "/news.aspx");
			CheckIn(author, "/products/widgets.aspx");
			// A draft is sent by those with Modify alone.
			HttpClient approver = this.SignedIn("approver");
			string html = Click(approver, approver.GetStringAsync(Pages).Result, "Draft");
			// The approver sees every draft's check box disabled.
			Assert.Contains("rowCheck\" disabled=\"disabled\"", html);
			Assert.DoesNotContain("rowCheck\" />", html);
			html = Click(author, author.GetStringAsync(Pages).Result, "Draft");
			Dictionary<string, string[]> rows = Rows(html);
			Assert.Contains("news", rows.Keys);
			Assert.Contains("widgets", rows.Keys);
			Assert.All(rows.Values, row => Assert.Equal("Draft", row[1]));

			// Ticks both rows by their check box names and clicks the grid's command.
			html = Click(author, html, "Send for approval", new Dictionary<string, string> { { rows["news"][0], "on" }, { rows["widgets"][0], "on" } });
			// The For approval filter is clicked on the HTML returned by the command.
			rows = Rows(Click(author, html, "For approval"));
			Assert.Equal("For approval", rows["news"][1]);
			Assert.Equal("For approval", rows["widgets"][1]);
			Assert.All(rows.Values, row => Assert.Equal("For approval", row[1]));
		}

		[Fact]
		public void WorkflowStateOutlastsARestart()
		{
			HttpClient author = this.SignedIn("author");
			CheckIn(author, "/members.aspx");
			string html = Click(author, author.GetStringAsync(Pages).Result, "Draft");
			Click(author, html, "Send for approval", new Dictionary<string, string> { { Rows(html)["members"][0], "on" } });
			// The workflow state is written to disk, which is what lets it survive the restart.
			Assert.True(File.Exists(Path.Combine(this.site.Root, "App_Data", "Workflows.xml")));

			// A changed web.config makes the host start the application again.
			File.SetLastWriteTimeUtc(Path.Combine(this.site.Root, "web.config"), DateTime.UtcNow);
			System.Threading.Thread.Sleep(3000);
			HttpClient approver = this.SignedIn("approver");
			html = Click(approver, approver.GetStringAsync(Pages).Result, "For approval");
			Assert.Equal("For approval", Rows(html)["members"][1]);
			// After the restart the approver is still offered Approve in the grid.
			Assert.Matches("workflowActions\\$Approve&#39;,&#39;&#39;\\)\">Approve<", html);
		}
	}
}
