// Stand-in for the Telerik.Web library: resolves application-relative and absolute URLs.
using System;
using System.Web;

namespace Telerik.Web
{
	/// <summary>
	/// URL helpers: "~/" paths against the application's virtual path, absolute URLs against the
	/// current request.
	/// </summary>
	public static class UrlPath
	{
		/// <summary>"~/x" and a relative "x" give the application path plus "x"; a rooted or absolute URL is returned as it is.</summary>
		public static string ResolveUrl(string url)
		{
			if (string.IsNullOrEmpty(url) || url[0] == '/' || IsAbsolute(url))
				return url;
			string rest = url[0] != '~' ? url : url.Length > 1 && (url[1] == '/' || url[1] == '\\') ? url.Substring(2) : url.Substring(1);
			return AppendSlashToPathIfNeeded(HttpRuntime.AppDomainAppVirtualPath ?? "/") + rest;
		}

		/// <summary>True when the URL starts with a scheme ("http:", "mailto:"...).</summary>
		public static bool IsAbsolute(string url)
		{
			int colon = string.IsNullOrEmpty(url) ? -1 : url.IndexOf(':');
			return colon > 0 && Uri.CheckSchemeName(url.Substring(0, colon));
		}

		/// <summary>Resolves the URL and makes it absolute on the scheme, host and port of the current request.</summary>
		public static string ResolveAbsoluteUrl(string url)
		{
			if (IsAbsolute(url))
				return url;
			HttpContext context = HttpContext.Current;
			if (context == null)
				throw new InvalidOperationException("A relative URL can only be made absolute during a request.");
			return new Uri(context.Request.Url, ResolveUrl(url)).AbsoluteUri;
		}

		/// <summary>Makes the URL absolute on the given host, keeping the scheme and port of <paramref name="uri"/>.</summary>
		public static string CreateAbsoluteUrl(Uri uri, string host, string url)
		{
			return new Uri(new UriBuilder(uri.Scheme, host, uri.Port).Uri, ResolveUrl(url)).AbsoluteUri;
		}

		public static string AppendSlashToPathIfNeeded(string path)
		{
			return path == null || path.EndsWith("/") ? path : path + "/";
		}
	}
}
