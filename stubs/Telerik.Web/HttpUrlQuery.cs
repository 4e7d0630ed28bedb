// Stand-in for the Telerik.Web library: an editable query string.
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace Telerik.Web
{
	/// <summary>
	/// A query string as a name/value collection (keys case-insensitive, in order). An item without
	/// "=" (such as "404;http://host/x") is kept as a key with no value and written back as it was.
	/// </summary>
	public class HttpUrlQuery : NameValueCollection
	{
		/// <summary>Parses a query, with or without the leading "?".</summary>
		public HttpUrlQuery(string query)
		{
			if (string.IsNullOrEmpty(query))
				return;
			foreach (string part in query.TrimStart('?').Split('&'))
			{
				int eq = part.IndexOf('=');
				if (part.Length > 0)
					Add(HttpUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq)), eq < 0 ? null : HttpUtility.UrlDecode(part.Substring(eq + 1)));
			}
		}

		/// <summary>A new copy of the query the client sent with the current request.</summary>
		public static HttpUrlQuery Current
		{
			get
			{
				string rawUrl = HttpContext.Current.Request.RawUrl;
				int index = rawUrl.IndexOf('?');
				return new HttpUrlQuery(index < 0 ? null : rawUrl.Substring(index));
			}
		}

		public bool Contains(string key)
		{
			return Array.Exists(AllKeys, k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Adds the items of another query; an existing key is replaced only when <paramref name="overwrite"/> is set.</summary>
		public void Add(string query, bool overwrite)
		{
			HttpUrlQuery other = new HttpUrlQuery(query);
			foreach (string key in other.AllKeys)
			{
				if (overwrite || !Contains(key))
					Set(key, other[key]);
			}
		}

		/// <summary>"?a=1&amp;b=2", or an empty string when there are no items.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (string key in AllKeys)
			{
				string[] values = GetValues(key);
				foreach (string value in values ?? new string[] { null })
				{
					sb.Append(sb.Length == 0 ? '?' : '&').Append(Encode(key));
					if (value != null)
						sb.Append('=').Append(Encode(value));
				}
			}
			return sb.ToString();
		}

		// Escapes only what would change the query's meaning, so URLs inside it stay readable.
		private static string Encode(string text)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				if (b > 0x20 && b < 0x7f && "&=#+%".IndexOf((char)b) < 0)
					sb.Append((char)b);
				else
					sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
