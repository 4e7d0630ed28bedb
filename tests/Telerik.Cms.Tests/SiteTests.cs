/*
 * Requests the site's public pages over HTTP and checks the HTML, status codes and Location
 * headers they return. Each test opens its own client from the shared fixture, so any sign-in
 * cookie lasts only for that test's using block. Get and Body wait on the async calls, which keeps
 * every test synchronous.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// The public jobs of the site over HTTP, on the pages of Data/site.xml: template "Main"
	/// (App_Master/Site.master, a Label in "Header"), pages home (the home page), about (title,
	/// description, keywords, additional URL ~/company.aspx), products (group) with widgets, hidden
	/// (not navigable), elsewhere (external URL), members (denies anonymous users), news (cached).
	/// </summary>
	[Collection("Site")]
	public class SiteTests
	{
		/// <summary>
		/// Shared by every test in the "Site" collection; it supplies the clients, the sign-in
		/// helper and the site's root folder on disk.
		/// </summary>
		private readonly SiteFixture site;

		public SiteTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Redirects come back as responses, not followed, since the tests assert on 301 and 302
		/// statuses and Location headers.
		/// </summary>
		private HttpResponseMessage Get(HttpClient client, string url)
		{
			return client.GetAsync(url).Result;
		}

		private static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void PageIsBuiltFromTemplateMasterWithControlsTitleAndMeta()
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = this.Get(client, "/about.aspx");
				string html = Body(response);
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Matches(@"<title>\s*About us\s*</title>", html);
				Assert.Contains("<meta name=\"Description\" content=\"About the company\"", html);
				Assert.Contains("<meta name=\"Keywords\" content=\"about, company\"", html);
				// The span id joins the master's Header placeholder prefix with the Label's id,
				// and the pattern requires the template banner to come before the page's own text.
				Assert.Matches("<span id=\"ctl00_Header_Banner\">Template banner</span>\\s*About text", html);
				Assert.Contains("id=\"ctl00_Navigation\"", html);
			}
		}

		[Theory]
		[InlineData("/")]
		[InlineData("/default.aspx")]
		public void RootLeadsToHomePage(string url)
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = this.Get(client, url);
				// The redirect is only checked here; the home page is then requested separately.
				Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
				Assert.EndsWith("/home.aspx", response.Headers.Location.OriginalString);
				Assert.Contains("Welcome home", Body(this.Get(client, "/home.aspx")));
			}
		}

		[Theory]
		[InlineData("/elsewhere.aspx", "http://example.com/")]
		[InlineData("/products.aspx", "/products/widgets.aspx")]
		[InlineData("/company.aspx", "/about.aspx")]
		public void RedirectPagesSendVisitorOn(string url, string target)
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = this.Get(client, url);
				// Either a permanent or a temporary redirect passes; the message names the url and
				// the status so a failing case shows which one broke.
				Assert.True((int)response.StatusCode == 301 || (int)response.StatusCode == 302, url + ": " + response.StatusCode);
				Assert.EndsWith(target, response.Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void ProtectedPageNeedsLoginAndViewPermission()
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = this.Get(client, "/members.aspx");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				// ReturnUrl holds the URL-encoded path, so "/members.aspx" appears as
				// "%2fmembers.aspx".
				Assert.EndsWith("/sitefinity/login.aspx?ReturnUrl=%2fmembers.aspx", response.Headers.Location.OriginalString);
				// After signing in, the response sends the visitor back to the ReturnUrl.
				response = SiteFixture.SignIn(client, "/members.aspx", "admin", "password");
				Assert.EndsWith("/members.aspx", response.Headers.Location.OriginalString);
				Assert.Contains("Members text", Body(this.Get(client, "/members.aspx")));
			}
			// A new client, so the admin's cookie does not carry over to the visitor.
			using (HttpClient client = this.site.Client())
			{
				SiteFixture.SignIn(client, "/members.aspx", "visitor", "visitor1");
				// The visitor is signed in but lacks view permission, so the answer is 403 rather
				// than another login redirect.
				Assert.Equal(HttpStatusCode.Forbidden, this.Get(client, "/members.aspx").StatusCode);
			}
		}

		[Fact]
		public void UrlOfNoPageFallsThroughToFiles()
		{
			// No page in site.xml has this URL, so the request reaches the real file, which is
			// compiled and prints 6 * 7, that is "42".
			File.WriteAllText(Path.Combine(this.site.Root, "plain.aspx"), "<%= 6 * 7 %>");
			using (HttpClient client = this.site.Client())
			{
				Assert.Equal("42", Body(this.Get(client, "/plain.aspx")));
				// With neither a page nor a file, the answer is 404.
				Assert.Equal(HttpStatusCode.NotFound, this.Get(client, "/nothing.aspx").StatusCode);
			}
		}

		[Fact]
		public void MasterNavigationShowsNavigablePages()
		{
			using (HttpClient client = this.site.Client())
			{
				string html = Body(this.Get(client, "/about.aspx"));
				foreach (string page in new[] { "home", "about", "products", "widgets", "news" })
					Assert.Contains(">" + page + "</a>", html);
				// The link is relative to the about page.
				Assert.Contains("href=\"products/widgets.aspx\"", html);
				Assert.DoesNotContain(">hidden</a>", html);
				Assert.DoesNotContain("hidden.aspx", html);
				// A hidden page is left out of the navigation but is still served.
				Assert.Equal(HttpStatusCode.OK, this.Get(client, "/hidden.aspx").StatusCode);
			}
		}
	}
}
