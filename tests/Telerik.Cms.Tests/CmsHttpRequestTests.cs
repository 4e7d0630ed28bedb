/*
 * Checks how CmsRequest splits a raw URL into path, segments, extensions, file name and query, and
 * what it keeps once Initialize gives it a rewritten URL.
 */
using Telerik.Cms.Web;
using Xunit;

namespace Telerik.Cms.Tests
{
	public class CmsHttpRequestTests
	{
		[Fact]
		public void RawUrlIsSplitAsTheModuleReadsIt()
		{
			// Home.Template.aspx gives the extension .aspx and the long extension .template.aspx.
			// The query value comes back decoded, while OriginalQueryString stays encoded.
			CmsRequest request = new CmsRequest("/Shop/Home.Template.aspx?a=1&b=x%20y");
			Assert.Equal("/Shop/Home.Template.aspx", request.Path);
			Assert.Equal("/shop/home.template.aspx", request.PathLower);
			Assert.Equal(new[] { "Shop", "Home.Template.aspx" }, request.PathSegments);
			Assert.Equal(".aspx", request.Extension);
			Assert.Equal(".template.aspx", request.LongExtensionLower);
			Assert.Equal("Home", request.FileNameWithoutExtension);
			Assert.Equal("x y", request.QueryStirng["b"]);
			Assert.Equal("?a=1&b=x%20y", request.OriginalQueryString);
		}

		[Fact]
		public void FolderUrlLosesItsSlashAndHasNoExtension()
		{
			CmsRequest request = new CmsRequest("/about/");
			Assert.Equal("/about", request.Path);
			Assert.Equal(string.Empty, request.Extension);
			Assert.Equal(string.Empty, request.LongExtension);
			Assert.Equal("about", request.FileNameLower);
			Assert.Equal("/about", request.ToString());
		}

		[Fact]
		public void RewrittenRequestKeepsWhatItCameWith()
		{
			CmsRequest request = new CmsRequest("/en/about.aspx?x=1");
			// Only the path differs from the original, so IsPathChanged alone is set until a query
			// key is added; the added key then follows x=1 in ToString.
			request.Initialize("/about.aspx?x=1");
			Assert.True(request.IsPathChanged);
			Assert.False(request.IsQueryStringChanged);
			Assert.Equal("/en/about.aspx", request.OriginalPath);
			request.QueryStirng["sflang"] = "en";
			Assert.True(request.IsQueryStringChanged);
			Assert.Equal("/about.aspx?x=1&sflang=en", request.ToString());
		}
	}
}
