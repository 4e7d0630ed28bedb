namespace Telerik.Cms.Web
{
	using System;
	using System.Web;
	using System.Web.Hosting;
	using Telerik.Web;

	/// <summary>
	/// The URL of the current request, split into path, file name, extensions and query, which
	/// the CMS may change while it routes the request. The values it was created with are kept.
	/// </summary>
	public class CmsHttpRequest
	{
		static string[] applicationSegments;

		string path;
		string pathLower;
		string fileName;
		HttpUrlQuery query;
		string originalPath;
		readonly string originalRawUrl;
		readonly string originalQueryString;

		/// <summary>
		/// Splits the raw URL (path and optional query) of a request.
		/// </summary>
		public CmsHttpRequest(string rawUrl)
		{
			this.originalRawUrl = rawUrl ?? string.Empty;
			int queryIndex = this.originalRawUrl.IndexOf('?');
			this.originalQueryString = queryIndex == -1 ? string.Empty : this.originalRawUrl.Substring(queryIndex);
			this.originalPath = this.Parse(this.originalRawUrl, false);
		}

		/// <summary>
		/// The request of the current HTTP context, or null.
		/// </summary>
		public static CmsHttpRequest Current
		{
			get
			{
				HttpContext context = HttpContext.Current;
				return context == null ? null : context.Items[CmsContext.CurrentRequestKey] as CmsHttpRequest;
			}
			set
			{
				HttpContext.Current.Items[CmsContext.CurrentRequestKey] = value;
			}
		}

		/// <summary>
		/// The segments of the application's virtual path; none for an application at "/".
		/// </summary>
		public static string[] ApplicationSegments
		{
			get
			{
				if (applicationSegments == null)
					applicationSegments = SplitPath(HostingEnvironment.ApplicationVirtualPath ?? "/");
				return applicationSegments;
			}
		}

		/// <summary>
		/// The decoded path, without the query and without a trailing "/"; empty for "/".
		/// </summary>
		public string Path
		{
			get { return this.path; }
		}

		public string PathLower
		{
			get { return this.pathLower ?? (this.pathLower = this.path.ToLowerInvariant()); }
		}

		public string[] PathSegments
		{
			get { return SplitPath(this.path); }
		}

		/// <summary>
		/// The last extension of the file name, e.g. ".aspx"; empty when there is none.
		/// </summary>
		public string Extension
		{
			get
			{
				int dot = this.fileName.LastIndexOf('.');
				return dot == -1 ? string.Empty : this.fileName.Substring(dot);
			}
		}

		public string ExtensionLower
		{
			get { return this.Extension.ToLowerInvariant(); }
		}

		/// <summary>
		/// The file name from its first dot on, e.g. ".template.aspx"; empty when there is none.
		/// </summary>
		public string LongExtension
		{
			get
			{
				int dot = this.fileName.IndexOf('.');
				return dot == -1 ? string.Empty : this.fileName.Substring(dot);
			}
		}

		public string LongExtensionLower
		{
			get { return this.LongExtension.ToLowerInvariant(); }
		}

		public string FileNameLower
		{
			get { return this.fileName.ToLowerInvariant(); }
		}

		/// <summary>
		/// The file name without its long extension, e.g. "home" for "home.template.aspx".
		/// </summary>
		public string FileNameWithoutExtension
		{
			get { return this.fileName.Substring(0, this.fileName.Length - this.LongExtension.Length); }
		}

		/// <summary>
		/// The query of the request; changes to it are part of ToString().
		/// </summary>
		public HttpUrlQuery QueryStirng
		{
			get { return this.query; }
		}

		/// <summary>
		/// The path the request came with, as sent; restored by the pages so that postbacks keep it.
		/// </summary>
		public string OriginalPath
		{
			get { return this.originalPath; }
			set { this.originalPath = value; }
		}

		public string OriginalRawUrl
		{
			get { return this.originalRawUrl; }
		}

		/// <summary>
		/// The query the request came with, starting with "?"; empty when there was none.
		/// </summary>
		public string OriginalQueryString
		{
			get { return this.originalQueryString; }
		}

		public bool IsPathChanged
		{
			get { return !string.Equals(this.path, this.originalPath.TrimEnd('/'), StringComparison.Ordinal); }
		}

		public bool IsQueryStringChanged
		{
			get { return this.query.ToString() != new HttpUrlQuery(this.originalQueryString).ToString(); }
		}

		/// <summary>
		/// Sets path and query from a URL as requested by the client.
		/// </summary>
		public void Initialize(string url)
		{
			this.Initialize(url, false);
		}

		/// <summary>
		/// Sets path and query from a URL; isResolved tells that the CMS has already rewritten it.
		/// </summary>
		public void Initialize(string url, bool isResolved)
		{
			this.Parse(url ?? string.Empty, isResolved);
		}

		// Returns the decoded path as given, before the trailing "/" is cut. An absolute URL (an
		// external redirect target) is kept as it is.
		private string Parse(string url, bool isResolved)
		{
			int queryIndex = url.IndexOf('?');
			string fullPath = queryIndex == -1 ? url : url.Substring(0, queryIndex);
			string newPath = fullPath;
			if (fullPath.IndexOf("://", StringComparison.Ordinal) == -1)
			{
				fullPath = Uri.UnescapeDataString(fullPath);
				newPath = fullPath.TrimEnd('/');
			}
			this.ValidatePath(ref newPath, isResolved);

			this.path = newPath;
			this.pathLower = null;
			this.fileName = newPath.Substring(newPath.LastIndexOf('/') + 1);
			this.query = new HttpUrlQuery(queryIndex == -1 ? string.Empty : url.Substring(queryIndex));
			return fullPath;
		}

		/// <summary>
		/// Lets a derived request correct the path before it is used.
		/// </summary>
		protected virtual void ValidatePath(ref string path, bool isResolved)
		{
		}

		/// <summary>
		/// The path followed by the query.
		/// </summary>
		public override string ToString()
		{
			return this.path + this.query.ToString();
		}

		static string[] SplitPath(string path)
		{
			return path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
