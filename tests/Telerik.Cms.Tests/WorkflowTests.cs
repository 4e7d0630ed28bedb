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
	/// A copy with allowPageWorkflow="true", each page with its own workflow id, and three users
	/// who sign in with the visitor's password: "author" (Modify), "approver" (Approve) and
	/// "publisher" (Publish) on the page root, each with access to the administration.
	/// </summary>
	public class WorkflowSite : SiteFixture
	{
		public const string RootId = "0e6a9a3c-1d5e-4a8e-9d2e-3f0c5b8e7a11";

		public WorkflowSite() : base(root =>
		{
			PublicSite.Edit(root, "web.config", "allowPageWorkflow=\"false\"", "allowPageWorkflow=\"true\"");
			string store = File.ReadAllText(Path.Combine(root, "App_Data", "Cms.xml"));
			store = Regex.Replace(store, "<Pages><ID>([^<]+)</ID>", m => m.Value + "<WorkflowID>" + Guid.NewGuid() + "</WorkflowID>");
			File.WriteAllText(Path.Combine(root, "App_Data", "Cms.xml"), store.Replace("</Cms>",
				"<Variables><Name>SecurityRootID</Name><Value>" + RootId + "</Value></Variables></Cms>"));
			string users = File.ReadAllText(Path.Combine(root, "App_Data", "Users.xml"));
			string visitor = Regex.Match(users, "<user name=\"visitor\"[^>]*/>").Value;
			string added = string.Empty, global = string.Empty, pages = string.Empty;
			foreach (string[] user in new[] { new[] { "author", "261" }, new[] { "approver", "65" }, new[] { "publisher", "129" } })
			{
				added += visitor.Replace("\"visitor\"", "\"" + user[0] + "\"") + "<role name=\"" + user[0] + "s\"><member>" + user[0] + "</member></role>";
				global += "<role provider=\"Roles\" role=\"" + user[0] + "s\" grant=\"16\" deny=\"0\"/>";
				pages += "<role provider=\"Roles\" role=\"" + user[0] + "s\" grant=\"" + user[1] + "\" deny=\"0\"/>";
			}
			PublicSite.Edit(root, "App_Data/Users.xml", "</users>", added + "</users>");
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
			string prefix = Regex.Match(html, "name=\"([^\"]+\\$)sel\"").Groups[1].Value;
			string label = Regex.Match(html, "controlId=\"([^\"]+)\"[^>]*>Label<").Groups[1].Value;
			SiteFixture.PostBack(client, url, new Dictionary<string, string>
			{
				{ prefix + "sel", label }, { prefix + "addCtrl_zns", "content" }, { prefix + "tIdx", "" }, { prefix + "addCtrl", "Add" }
			});
			html = client.GetStringAsync(url).Result;
			string target = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"><strong[^>]*>Save changes").Groups[1].Value;
			return SiteFixture.PostBack(client, url, new Dictionary<string, string> { { "__EVENTTARGET", target } });
		}

		private string Status(string pageId)
		{
			string store = File.ReadAllText(Path.Combine(this.site.Root, "App_Data", "Cms.xml"));
			return Regex.Match(store, "<ID>" + pageId + "</ID>.*?<WorkflowStatus>(\\w*)</WorkflowStatus>", RegexOptions.Singleline).Groups[1].Value;
		}

		[Fact]
		public void CheckInLeavesThePageUnpublished()
		{
			HttpResponseMessage saved = CheckIn(this.SignedIn("author"), "/about.aspx");
			Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
			Assert.StartsWith("/sitefinity/admin/pages.aspx?select=b8532931-7df3-48d1-b13a-a0d89ef4d4ba&action=saved", saved.Headers.Location.OriginalString);
			Assert.Equal("Draft", this.Status("b8532931-7df3-48d1-b13a-a0d89ef4d4ba"));
			string live = this.site.Client().GetStringAsync("/about.aspx").Result;
			Assert.Contains("About text", live);
			Assert.DoesNotContain("Label1", live);
		}
	}
}
