// Stand-in for the Telerik.Caching library: a rendered response kept in the output cache.
using System;
using System.Globalization;
using System.Web;

namespace Telerik.Caching
{
	/// <summary>
	/// A rendered response: its data, and the content type and charset of the response it was
	/// made for; answers conditional requests with 304 by Last-Modified and ETag.
	/// </summary>
	public class CachedItem
	{
		private readonly object data;
		private readonly string contentType;
		private readonly string charset;
		private readonly DateTime lastModified;
		private readonly string etag;

		/// <summary>Keeps data with the content type and charset of the current response.</summary>
		public CachedItem(object data)
		{
			this.data = data;
			HttpContext context = HttpContext.Current;
			if (context != null)
			{
				this.contentType = context.Response.ContentType;
				this.charset = context.Response.Charset;
			}
			DateTime now = DateTime.UtcNow;
			this.lastModified = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			this.etag = "\"" + this.lastModified.Ticks.ToString("x", CultureInfo.InvariantCulture) + "\"";
		}

		/// <summary>The output: a string, a byte array or a CustomResponseDataWriter.</summary>
		public object Data
		{
			get { return this.data; }
		}

		/// <summary>
		/// Sets the response's content type, charset, Last-Modified and ETag; sets status 304 when
		/// the request's If-None-Match or If-Modified-Since shows the client has this item.
		/// </summary>
		public void FillResponseInfo(HttpContext context)
		{
			HttpResponse response = context.Response;
			if (!string.IsNullOrEmpty(this.contentType))
				response.ContentType = this.contentType;
			if (!string.IsNullOrEmpty(this.charset))
				response.Charset = this.charset;
			response.AppendHeader("Last-Modified", this.lastModified.ToString("R", CultureInfo.InvariantCulture));
			response.AppendHeader("ETag", this.etag);

			string noneMatch = context.Request.Headers["If-None-Match"];
			string modifiedSince = context.Request.Headers["If-Modified-Since"];
			DateTime since;
			bool fresh = noneMatch != null
				? noneMatch == this.etag
				: modifiedSince != null && DateTime.TryParse(modifiedSince, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && since >= this.lastModified;
			if (fresh)
			{
				response.StatusCode = 304;
				response.SuppressContent = true;
			}
		}
	}
}
