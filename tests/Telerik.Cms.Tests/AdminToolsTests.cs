/*
 * Runs the admin's services, tools, modules and permissions screens over HTTP against a copy of
 * the site that AdminToolsSite prepares before it starts. Each test signs in with SignedIn, reads
 * pages, pulls control names out of the returned HTML with regular expressions and posts forms
 * back through SiteFixture.Form or SiteFixture.PostBack. One AdminToolsSite serves every test of
 * the class, so what one test saves stays for the others; SetGlobalRights rewrites the editors
 * role's rights, and each test that depends on those rights sets them itself.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A copy with a module of its own, registered both as a web module and as a service, and the
	/// user "visitor" in the role "editors".
	/// </summary>
	public class AdminToolsSite : SiteFixture
	{
		/// <summary>
		/// ASP.NET compiles this from App_Code when the copy starts. Name "News" is the value of
		/// the service and module query strings, and Title is the menu text and heading. The
		/// asService flag picks the texts the tests look for: "News service" with "service
		/// settings" on the services screen, and "news list" on the module page.
		/// </summary>
		private const string Module = @"using System.Web.UI; using System.Web.UI.WebControls; using Telerik; using Telerik.Web;
public class NewsModule : WebModule
{
	public override string Name { get { return ""News""; } }
	public override string Title { get { return ""News items""; } }
	public override Control CreateControlPanel(TemplateControl parent, bool asService)
	{
		ControlPanelBase panel = new ControlPanelBase(asService ? ""News service"" : ""News panel"");
		panel.Controls.Add(new Literal { Text = asService ? ""service settings"" : ""news list"" });
		return panel;
	}
}";

		public AdminToolsSite() : base(root =>
		{
			// In each pair of strings the first is the text to find and the second its
			// replacement. The module goes into the modules list, and a services list naming the
			// same NewsModule type is put just before the tools list.
			PublicSite.Edit(root, "web.config", "<modules>", "<modules><add name=\"news\" type=\"NewsModule\"/>",
				"<tools>", "<services><add name=\"news\" type=\"NewsModule\"/></services><tools>");
			// Adds the role editors with visitor as its only member; the role has no rights until
			// SetGlobalRights grants them.
			PublicSite.Edit(root, "App_Data/Users.xml", "</users>", "<role name=\"editors\"><member>visitor</member></role></users>");
			Directory.CreateDirectory(Path.Combine(root, "App_Code"));
			File.WriteAllText(Path.Combine(root, "App_Code", "News.cs"), Module);
		})
		{
		}
	}

	/// <summary>
	/// The admin's services, tools (site export), modules and global permissions screens.
	/// </summary>
	public class AdminToolsTests : IClassFixture<AdminToolsSite>
	{
		/// <summary>
		/// Requests use this lower-case path, but the links the site writes read
		/// /Sitefinity/Admin/, so assertions on links spell them as rendered.
		/// </summary>
		private const string Admin = "/sitefinity/admin/";
		private readonly SiteFixture site;

		public AdminToolsTests(AdminToolsSite site)
		{
			this.site = site;
		}

		private HttpClient SignedIn(string user, string password)
		{
			HttpClient client = this.site.Client();
			SiteFixture.SignIn(client, Admin + "Default.aspx", user, password);
			return client;
		}

		private static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Posts the form of the page back with its hidden fields and the given ones.</summary>
		private static string Post(HttpClient client, string url, string page, Dictionary<string, string> fields)
		{
			return Body(client.PostAsync(url, new FormUrlEncodedContent(SiteFixture.Form(page, fields))).Result);
		}

		/// <summary>Gives the role just the global rights named (by their labels) on the permissions screen.</summary>
		private static void SetGlobalRights(HttpClient admin, string role, params string[] rights)
		{
			const string set = "ctl00$Content$permissionSet$";
			string url = Admin + "CmsAdmin/Permissions.aspx";
			// This first postback selects the role in the roles list, so the returned page shows
			// that role's checkboxes; their names are read from this page.
			string page = Body(SiteFixture.PostBack(admin, url, new Dictionary<string, string> { { "__EVENTTARGET", set + "rolesList" }, { set + "rolesList", role } }));
			Dictionary<string, string> fields = new Dictionary<string, string> { { set + "rolesList", role } };
			// The save target is the first postback link with an empty argument whose anchor wraps
			// a strong element.
			fields["__EVENTTARGET"] = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"><strong").Groups[1].Value;
			// Each label goes into the pattern as it is and finds the checkbox in the row it
			// heads. A label that matches nothing gives an empty name, so the key "" is posted.
			// Boxes whose labels are not given are not posted as on; with no labels, as in the
			// last test, the role is left with no rights.
			foreach (string right in rights)
				fields[Regex.Match(page, "<th>" + right + "</th><td><input [^>]*name=\"([^\"]+)\"").Groups[1].Value] = "on";
			Assert.Contains("The permissions were saved.", Post(admin, url, page, fields));
		}

		[Fact]
		public void ServicesAreListedShowTheirPanelAndOnlyUnrestrictedUsersEditTheirPermissions()
		{
			using (HttpClient admin = this.SignedIn("admin", "password"))
			using (HttpClient visitor = this.SignedIn("visitor", "visitor1"))
			{
				string list = admin.GetStringAsync(Admin + "CmsAdmin/Services.aspx").Result;
				Assert.Contains("Services.aspx?service=News\">News</a>", list);
				Assert.Contains("?perms=all", list);
				string panel = admin.GetStringAsync(Admin + "CmsAdmin/Services.aspx?service=News").Result;
				Assert.Contains("<h1>News service</h1>", panel);
				Assert.Contains("service settings", panel);

				// The visitor needs CMS access to open the admin at all; with no rights,
				// Default.aspx answers Forbidden, as the last test shows.
				SetGlobalRights(admin, "editors", "CMS access");
				string perms = Admin + "CmsAdmin/Services.aspx?perms=all";
				string page = admin.GetStringAsync(perms).Result;
				string allow = Regex.Match(page, "<td>News</td><td>Allow <input [^>]*name=\"([^\"]+)\"").Groups[1].Value;
				string roles = Regex.Match(page, "<select name=\"([^\"]+)\"").Groups[1].Value;
				string save = Regex.Match(page, "<input type=\"submit\" name=\"([^\"]+)\" value=\"Save\"").Groups[1].Value;
				Post(admin, perms, page, new Dictionary<string, string> { { roles, "editors" }, { allow, "on" }, { save, "Save" } });

				// The service is allowed to editors now; a restricted user sees no permissions link and cannot save.
				list = visitor.GetStringAsync(Admin + "CmsAdmin/Services.aspx").Result;
				Assert.Contains("Services.aspx?service=News\">News</a>", list);
				Assert.DoesNotContain("?perms=all", list);
				page = visitor.GetStringAsync(perms).Result;
				Assert.Contains("disabled", Regex.Match(page, "<input type=\"submit\" name=\"[^\"]+\" value=\"Save\"[^>]*>").Value);
				// Posts the save directly rather than through the disabled button, reusing the
				// names read from the admin's page; the server answers with a status other than
				// OK.
				HttpResponseMessage denied = SiteFixture.PostBack(visitor, perms, new Dictionary<string, string> { { roles, "editors" }, { save, "Save" } });
				Assert.NotEqual(HttpStatusCode.OK, denied.StatusCode);
				// The refused post carried no Allow field, and the visitor still sees the service
				// after it.
				Assert.Contains("Services.aspx?service=News\">News</a>", visitor.GetStringAsync(Admin + "CmsAdmin/Services.aspx").Result);
			}
		}

		[Fact]
		public void ExportToolPacksTheSiteIntoAZipAndCleansUp()
		{
			using (HttpClient admin = this.SignedIn("admin", "password"))
			{
				string url = Admin + "CmsAdmin/Tools.aspx";
				string page = admin.GetStringAsync(url).Result;
				Assert.Contains("<li class=\"selected\"><a href=\"/Sitefinity/Admin/CmsAdmin/Tools.aspx\">Tools</a>", page);
				Assert.Contains("<h1>Export the site</h1>", page);
				// The export panel's inputs share a naming-container prefix; it is read off the
				// templateName input and reused for the description and the button.
				string field = Regex.Match(page, "name=\"([^\"]+)templateName\"").Groups[1].Value;
				page = Body(SiteFixture.PostBack(admin, url, new Dictionary<string, string>
				{
					{ field + "templateName", "backup" }, { field + "templateDescription", "Before the redesign" }, { field + "exportButton", "Export" }
				}));
				Assert.Contains("The site was exported as the template backup.", page);
			}

			string data = Path.Combine(this.site.Root, "App_Data");
			using (ZipArchive zip = new ZipArchive(File.OpenRead(Path.Combine(data, "Sitefinity_Exports", "backup.zip"))))
			{
				Assert.Equal(new[] { "description.txt", "project.zip", "web.config.xml" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
				using (StreamReader reader = new StreamReader(zip.GetEntry("description.txt").Open()))
					Assert.Equal("Before the redesign", reader.ReadToEnd());
				using (StreamReader reader = new StreamReader(zip.GetEntry("web.config.xml").Open()))
				{
					string config = reader.ReadToEnd();
					Assert.Contains("<cms ", config);
					Assert.DoesNotContain("<membership", config);
				}
				using (ZipArchive project = new ZipArchive(zip.GetEntry("project.zip").Open()))
				{
					string[] names = project.Entries.Select(e => e.FullName).ToArray();
					// project.zip holds the site's files, the App_Code module and the data written
					// as import files under the template name, while App_Data/Cms.xml itself is
					// left out.
					Assert.Contains("sitefinity/admin/CmsAdmin/Tools.aspx", names);
					Assert.Contains("App_Code/News.cs", names);
					Assert.Contains("App_Data/Sitefinity_DataImport/backup/CmsPages.xml", names);
					Assert.Contains("App_Data/Sitefinity_DataImport/backup/Security.xml", names);
					Assert.DoesNotContain("App_Data/Cms.xml", names);
					using (StreamReader reader = new StreamReader(project.GetEntry("App_Data/Sitefinity_DataImport/backup/CmsPages.xml").Open()))
						Assert.Contains("<Name>about</Name>", reader.ReadToEnd());
				}
			}
			// The working folders named after the template, under Sitefinity_Exports and
			// Sitefinity_DataImport, are gone once the zip exists.
			Assert.False(Directory.Exists(Path.Combine(data, "Sitefinity_Exports", "backup")));
			Assert.False(Directory.Exists(Path.Combine(data, "Sitefinity_DataImport", "backup")));
		}

		[Fact]
		public void ModulesAreInTheMenuAndShowTheirPanel()
		{
			using (HttpClient admin = this.SignedIn("admin", "password"))
			{
				Assert.Contains("<a href=\"/Sitefinity/Admin/Modules.aspx?module=News\">News items</a>", admin.GetStringAsync(Admin + "Default.aspx").Result);
				string page = admin.GetStringAsync(Admin + "Modules.aspx?module=News").Result;
				Assert.Contains("<li class=\"selected\"><a href=\"/Sitefinity/Admin/Modules.aspx?module=News\">", page);
				Assert.Contains("<h1>News items</h1>", page);
				Assert.Contains("news list", page);
			}
		}

		[Fact]
		public void GlobalRightsGrantedToARoleOpenTheAdminToItsUsers()
		{
			const string templates = "<a href=\"/Sitefinity/Admin/Templates.aspx\">";
			using (HttpClient admin = this.SignedIn("admin", "password"))
			using (HttpClient visitor = this.SignedIn("visitor", "visitor1"))
			{
				SetGlobalRights(admin, "editors", "CMS access");
				// With CMS access alone the visitor gets in, but the menu lacks the templates link
				// and Templates.aspx shows the refusal message.
				Assert.DoesNotContain(templates, visitor.GetStringAsync(Admin + "Default.aspx").Result);
				Assert.Contains("You do not have the permission", visitor.GetStringAsync(Admin + "Templates.aspx").Result);

				SetGlobalRights(admin, "editors", "CMS access", "Edit templates");
				Assert.Contains(templates, visitor.GetStringAsync(Admin + "Default.aspx").Result);
				HttpResponseMessage response = visitor.GetAsync(Admin + "Templates.aspx").Result;
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.DoesNotContain("You do not have the permission", Body(response));

				// No labels: the role is left with no rights, and the admin home then answers
				// Forbidden.
				SetGlobalRights(admin, "editors");
				Assert.Equal(HttpStatusCode.Forbidden, visitor.GetAsync(Admin + "Default.aspx").Result.StatusCode);
			}
		}
	}
}
