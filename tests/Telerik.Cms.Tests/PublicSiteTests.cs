using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// Site copies for the public jobs that need their own web.config: each edits the copy's
	/// web.config (and store, and adds files) before it starts, as a user would turn the job on.
	/// </summary>
	public static class PublicSite
	{
		/// <summary>A German version of the page "about" (LCID 7), live and staged.</summary>
		public const string GermanAbout =
			"<Languages><PageID>b8532931-7df3-48d1-b13a-a0d89ef4d4ba</PageID><LangID>7</LangID><MenuName>ueber</MenuName><Title>Ueber uns</Title><Status>Published</Status></Languages>"
			+ "<Versions><ID>17ecdc3d-3b23-4a4d-b12e-077c1a17dd9d</ID><PageID>b8532931-7df3-48d1-b13a-a0d89ef4d4ba</PageID><LangID>7</LangID><Kind>1</Kind><Version>1</Version><TemplateID>560a8194-7396-43b0-9b78-e6b6548cf5d2</TemplateID></Versions>"
			+ "<Versions><ID>27ecdc3d-3b23-4a4d-b12e-077c1a17dd9d</ID><PageID>b8532931-7df3-48d1-b13a-a0d89ef4d4ba</PageID><LangID>7</LangID><Version>1</Version><TemplateID>560a8194-7396-43b0-9b78-e6b6548cf5d2</TemplateID></Versions>"
			+ "<Controls><ID>10597d5c-f02b-4783-bfe0-7b54869a1d57</ID><OwnerID>17ecdc3d-3b23-4a4d-b12e-077c1a17dd9d</OwnerID><ContainerID>Content</ContainerID><Name>Text</Name><TypeName>System.Web.UI.WebControls.Literal, System.Web</TypeName><Properties>Text=Ueber+Text</Properties></Controls>"
			+ "<Controls><ID>10597d5c-f02b-4783-bfe0-7b54869a1d57</ID><OwnerID>27ecdc3d-3b23-4a4d-b12e-077c1a17dd9d</OwnerID><ContainerID>Content</ContainerID><Name>Text</Name><TypeName>System.Web.UI.WebControls.Literal, System.Web</TypeName><Properties>Text=Ueber+Text</Properties></Controls>";

		/// <summary>
		/// Controls a module would hand in: a URL-rewriter service that takes "/name.aspx" below its
		/// page for the article "name" and shows it with the site map's current node, and a control
		/// that shows how often it was rendered.
		/// </summary>
		private const string Controls = @"using System.Web; using System.Web.UI; using System.Web.UI.WebControls; using Telerik.Web;
public class NewsArticles : Literal, IUrlRewriterService
{
	public IUrlRewriteData GetUrlData(string url) { return url.LastIndexOf('/') == 0 && url.EndsWith("".aspx"") ? new Article(url.Substring(1, url.Length - 6)) : null; }
	protected override void Render(HtmlTextWriter writer)
	{
		Article article = (Article)this.Context.Items[""article""];
		writer.Write((article == null ? string.Empty : article.Name) + "" at "" + SiteMap.Provider.GetCurrentNodeAndHintAncestorNodes(-1).Title);
	}
}
public class Article : IUrlRewriteData
{
	public Article(string name) { this.Name = name; }
	public string Name;
	public string Key { get { return ""article""; } }
	public string ProviderName { get { return ""News""; } }
	public SiteMapNode BuildSiteMap(SiteMapProvider provider) { return new SiteMapNode(provider, this.Name, null, ""Article "" + this.Name); }
}
public class Stamp : Literal
{
	private static int count;
	protected override void Render(HtmlTextWriter writer) { writer.Write(""Stamp "" + System.Threading.Interlocked.Increment(ref count)); }
}";

		/// <summary>Replaces each odd argument by the next one in the copy's file.</summary>
		public static void Edit(string root, string file, params string[] replacements)
		{
			string path = Path.Combine(root, file);
			string text = File.ReadAllText(path);
			for (int i = 0; i < replacements.Length; i += 2)
			{
				Assert.Contains(replacements[i], text);
				text = text.Replace(replacements[i], replacements[i + 1]);
			}
			File.WriteAllText(path, text);
		}

		public static void Localize(string root, string mode)
		{
			Edit(root, "web.config", "<localization persistenceMode=\"None\"/>", "<localization " + mode + " defaultCulture=\"en\">"
				+ "<cultures><add culture=\"de\"/><add culture=\"fr\"/></cultures></localization>");
			Edit(root, "App_Data/Cms.xml", "</Cms>", GermanAbout + "</Cms>");
		}

		public static void Rewrite(string root)
		{
			Edit(root, "web.config",
				"<section name=\"cms\"", "<section name=\"urlrewrites\" type=\"Telerik.Cms.Web.AdvancedUrlRewriter, Telerik.Cms\"/><section name=\"cms\"",
				"</cms>", "<urlMappings><add key=\"shop.example.com\" value=\"products\"/></urlMappings></cms><urlrewrites>"
					+ @"<rule><url>^/old/(\w+)\.aspx$</url><rewrite>~/$1.aspx</rewrite></rule>"
					+ @"<rule mode=""TemporaryRedirect""><url>^/go/(\w+)\.aspx$</url><rewrite>~/$1.aspx</rewrite></rule>"
					+ @"<rule mode=""PermanentRedirect""><url>^/moved/(\w+)\.aspx$</url><rewrite>~/$1.aspx</rewrite></rule></urlrewrites>",
				"cachingMode=\"Provider\"", "cachingMode=\"AspNet\"",
				"Telerik.Cms.Web.CmsHttpModule,", "Telerik.Cms.Web.CmsHttpModuleUrlRewrite,",
				"Telerik.Cms.Web.CmsSiteMapProvider, Telerik.Cms\"", "Telerik.Cms.Web.CmsSiteMapProvider, Telerik.Cms\" hideUrlServiceNodes=\"false\"");
			Directory.CreateDirectory(Path.Combine(root, "App_Code"));
			File.WriteAllText(Path.Combine(root, "App_Code", "Controls.cs"), Controls);
			string rows = string.Empty;
			foreach (string version in new[] { "6d02ff34-68fd-4237-94f4-6c220d7681f5", "a981ecff-df31-4337-84fa-1734b2322860" })
				rows += "<Controls><ID>0331bab6-863d-4566-9b3b-bd2fad23e5dd</ID><OwnerID>" + version + "</OwnerID><ContainerID>Content</ContainerID><Name>Article</Name><TypeName>NewsArticles</TypeName></Controls>";
			foreach (string version in new[] { "e98ab019-d42d-4f24-a47e-fcc8b8707e38", "a695dd02-7408-46fe-8718-59a12690a740", "d663b590-4261-4d16-b4f4-610f935c9866", "69a34691-516b-4270-b4cc-9b85377b5cd4" })
				rows += "<Controls><ID>0531bab6-863d-4566-9b3b-bd2fad23e5dd</ID><OwnerID>" + version + "</OwnerID><ContainerID>Content</ContainerID><Name>Stamp</Name><TypeName>Stamp</TypeName></Controls>";
			Edit(root, "App_Data/Cms.xml",
				"<Name>about</Name>", "<Name>about</Name><RequireSSL>true</RequireSSL>",
				"<Name>hidden</Name>", "<Name>hidden</Name><Services>NewsArticles</Services>",
				"<Name>home</Name>", "<Name>home</Name><RequireCaching>true</RequireCaching><CacheDuration>600</CacheDuration>",
				"</Cms>", rows + "</Cms>");
		}

		public static HttpResponseMessage Get(HttpClient client, string url, string host = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
			if (host != null)
				request.Headers.Host = host;
			return client.SendAsync(request).Result;
		}

		public static string Body(HttpClient client, string url, string host = null)
		{
			return Get(client, url, host).Content.ReadAsStringAsync().Result;
		}
	}

	public class QueryStringLanguageSite : SiteFixture
	{
		public QueryStringLanguageSite() : base(root =>
		{
			PublicSite.Localize(root, "persistenceMode=\"QueryString\"");
			PublicSite.Edit(root, "web.config", "<cms ", "<cms useStrictLanguageVersions=\"true\" ");
		})
		{
		}
	}

	public class CookieLanguageSite : SiteFixture
	{
		public CookieLanguageSite() : base(root => PublicSite.Localize(root, "persistenceMode=\"Cookie\" autoSetClientLanguage=\"true\""))
		{
		}
	}

	public class SubdomainLanguageSite : SiteFixture
	{
		public SubdomainLanguageSite() : base(root => PublicSite.Localize(root, "persistenceMode=\"SubdomainMapping\""))
		{
		}
	}

	public class RewriteSite : SiteFixture
	{
		public RewriteSite() : base(PublicSite.Rewrite)
		{
		}
	}

	public class OldRewriteSite : SiteFixture
	{
		public OldRewriteSite() : base(root => PublicSite.Edit(root, "web.config",
			"<section name=\"cms\"", "<section name=\"urlrewrites\" type=\"Telerik.Cms.Web.OldUrlRewriting.AdvancedUrlRewriter, Telerik.Cms\"/><section name=\"cms\"",
			"</cms>", @"</cms><urlrewrites><rule><url>^/old/(\w+)\.aspx$</url><rewrite>/$1.aspx</rewrite></rule></urlrewrites>",
			"Telerik.Cms.Web.CmsHttpModule,", "Telerik.Cms.Web.OldUrlRewriting.CmsHttpModuleUrlRewrite,"))
		{
		}
	}

	public class DisabledSite : SiteFixture
	{
		public DisabledSite() : base(root => PublicSite.Edit(root, "web.config", "<cms ", "<cms disabled=\"true\" "))
		{
		}
	}

	public class QueryStringLanguageTests : IClassFixture<QueryStringLanguageSite>
	{
		private readonly SiteFixture site;

		public QueryStringLanguageTests(QueryStringLanguageSite site)
		{
			this.site = site;
		}

		[Fact]
		public void PathPrefixPicksCultureVersionAndLinks()
		{
			using (HttpClient client = this.site.Client())
			{
				string german = PublicSite.Body(client, "/de/about.aspx");
				Assert.Matches(@"<title>\s*Ueber uns\s*</title>", german);
				Assert.Contains("Ueber Text", german);
				Assert.Contains("href=\"about.aspx\">ueber</a>", german);
				Assert.DoesNotContain(">home</a>", german);
				Assert.Contains("About text", PublicSite.Body(client, "/about.aspx"));
				// The default culture's prefix is taken off: its links carry none.
				HttpResponseMessage english = PublicSite.Get(client, "/en/about.aspx");
				Assert.Equal(HttpStatusCode.OK, english.StatusCode);
				string html = english.Content.ReadAsStringAsync().Result;
				Assert.Contains("About text", html);
				Assert.Contains("href=\"../home.aspx\">home</a>", html);
			}
		}

		[Fact]
		public void StrictVersionsRefuseMissingCultureVersion()
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = PublicSite.Get(client, "/fr/about.aspx");
				Assert.NotEqual(HttpStatusCode.OK, response.StatusCode);
				Assert.Contains("This page has no version in the requested language.", response.Content.ReadAsStringAsync().Result);
			}
		}
	}

	public class CookieLanguageTests : IClassFixture<CookieLanguageSite>
	{
		private readonly SiteFixture site;

		public CookieLanguageTests(CookieLanguageSite site)
		{
			this.site = site;
		}

		[Fact]
		public void SflangSwitchesAndBrowserLanguageRedirects()
		{
			using (HttpClient client = this.site.Client())
			{
				string german = PublicSite.Body(client, "/about.aspx?sflang=de");
				Assert.Contains("Ueber Text", german);
				Assert.Contains("href=\"about.aspx?sflang=de\">ueber</a>", german);
				string english = PublicSite.Body(client, "/about.aspx");
				Assert.Contains("About text", english);
				Assert.Contains("href=\"home.aspx?sflang=en\">home</a>", english);
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "/about.aspx");
				request.Headers.Add("Accept-Language", "de-DE,de;q=0.8");
				HttpResponseMessage response = client.SendAsync(request).Result;
				Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
				Assert.Equal("/about.aspx?sflang=de", response.Headers.Location.OriginalString);
			}
		}
	}

	public class SubdomainLanguageTests : IClassFixture<SubdomainLanguageSite>
	{
		private readonly SiteFixture site;

		public SubdomainLanguageTests(SubdomainLanguageSite site)
		{
			this.site = site;
		}

		[Fact]
		public void HostNamesLastLabelPicksCulture()
		{
			using (HttpClient client = this.site.Client())
			{
				Assert.Contains("Ueber Text", PublicSite.Body(client, "/about.aspx", "example.de"));
				Assert.Contains("About text", PublicSite.Body(client, "/about.aspx", "example.com"));
			}
		}
	}

	/// <summary>
	/// CmsHttpModuleUrlRewrite with rules, a domain mapping of shop.example.com to "products", the
	/// AspNet caching mode (home and news cached), about requiring SSL, and hidden carrying the
	/// URL-rewriter service.
	/// </summary>
	public class RewriteTests : IClassFixture<RewriteSite>
	{
		private readonly SiteFixture site;

		public RewriteTests(RewriteSite site)
		{
			this.site = site;
		}

		[Fact]
		public void RulesRewriteAndRedirect()
		{
			using (HttpClient client = this.site.Client())
			{
				Assert.Contains("Welcome home", PublicSite.Body(client, "/old/home.aspx"));
				HttpResponseMessage response = PublicSite.Get(client, "/go/news.aspx");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/news.aspx", response.Headers.Location.OriginalString);
				response = PublicSite.Get(client, "/moved/news.aspx");
				Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
				Assert.Equal("/news.aspx", response.Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void PageRequiringSslIsSentToHttps()
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = PublicSite.Get(client, "/about.aspx");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("https://127.0.0.1:" + this.site.Port + "/about.aspx", response.Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void Sf404ServesPageOfRequestedPath()
		{
			using (HttpClient client = this.site.Client())
			{
				Assert.Contains("Hidden text", PublicSite.Body(client, "/sf404.aspx?404;http://127.0.0.1/hidden"));
				Assert.Equal(HttpStatusCode.NotFound, PublicSite.Get(client, "/sf404.aspx?404;http://127.0.0.1/nothing").StatusCode);
			}
		}

		[Fact]
		public void MappedHostServesItsSubtree()
		{
			using (HttpClient client = this.site.Client())
			{
				string html = PublicSite.Body(client, "/widgets.aspx", "shop.example.com");
				Assert.Contains("Widgets text", html);
				Assert.Contains("href=\"widgets.aspx\">widgets</a>", html);
				Assert.Equal(HttpStatusCode.NotFound, PublicSite.Get(client, "/products/widgets.aspx").StatusCode);
			}
		}

		[Fact]
		public void RewriterServiceTakesTrailingSegment()
		{
			using (HttpClient client = this.site.Client())
			{
				Assert.Contains("latest at Article latest", PublicSite.Body(client, "/hidden/latest.aspx"));
				Assert.Equal(HttpStatusCode.NotFound, PublicSite.Get(client, "/hidden/a/b.aspx").StatusCode);
			}
		}

		[Fact]
		public void AspNetOutputCacheKeepsEachPage()
		{
			using (HttpClient client = this.site.Client())
			{
				string news = PublicSite.Body(client, "/news.aspx");
				string home = PublicSite.Body(client, "/home.aspx");
				Assert.Contains("News text", news);
				Assert.Contains("Welcome home", home);
				Assert.Equal(news, PublicSite.Body(client, "/news.aspx"));
				Assert.Equal(home, PublicSite.Body(client, "/home.aspx"));
				using (AdminTabs admin = new AdminTabs(this.site))
					AdminPagesTests.Save(admin, AdminPagesTests.News, "Title", "Latest news");
				string fresh = PublicSite.Body(client, "/news.aspx");
				Assert.Matches(@"<title>\s*Latest news\s*</title>", fresh);
				Assert.NotEqual(news, fresh);
			}
		}
	}

	public class OldRewriteTests : IClassFixture<OldRewriteSite>
	{
		private readonly SiteFixture site;

		public OldRewriteTests(OldRewriteSite site)
		{
			this.site = site;
		}

		[Fact]
		public void RuleRewritesToPage()
		{
			using (HttpClient client = this.site.Client())
				Assert.Contains("About text", PublicSite.Body(client, "/old/about.aspx"));
		}
	}

	public class DisabledSiteTests : IClassFixture<DisabledSite>
	{
		private readonly SiteFixture site;

		public DisabledSiteTests(DisabledSite site)
		{
			this.site = site;
		}

		[Fact]
		public void PagesGoToStartupWizard()
		{
			using (HttpClient client = this.site.Client())
			{
				HttpResponseMessage response = PublicSite.Get(client, "/about.aspx");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/sitefinity/cmsstartup.aspx", response.Headers.Location.OriginalString);
				Assert.Contains("not set up yet", PublicSite.Body(client, "/sitefinity/cmsstartup.aspx"));
			}
		}
	}
}
