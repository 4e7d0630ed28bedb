// Stand-in for the Telerik search library: re-encodes a downloaded HTML page.
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Telerik.Framework.Search
{
	/// <summary>Converts a downloaded HTML page to a given encoding.</summary>
	public static class HtmlPageEncodingHelper
	{
		private static readonly Regex headerCharset = new Regex(@"charset\s*=\s*[""']?([\w.:-]+)", RegexOptions.IgnoreCase);
		private static readonly Regex metaCharset = new Regex(@"<meta[^>]+charset\s*=\s*[""']?([\w.:-]+)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Converts data, downloaded from url with client, to encoding. The page's own encoding is
		/// taken from its byte order mark, the response's Content-Type, a meta charset in its first
		/// 4 KB, or else client.Encoding.
		/// </summary>
		public static byte[] GetEncodedDataForHtmlPage(WebClient client, byte[] data, Encoding encoding, string url)
		{
			if (data == null || data.Length == 0)
				return data;

			int bomLength;
			Encoding source = FromBom(data, out bomLength);
			if (source == null && client.ResponseHeaders != null)
				source = FromCharset(headerCharset, client.ResponseHeaders[HttpResponseHeader.ContentType], url);
			if (source == null)
				source = FromCharset(metaCharset, Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 4096)), url);
			if (source == null)
				source = client.Encoding;

			return Encoding.Convert(source, encoding, data, bomLength, data.Length - bomLength);
		}

		private static Encoding FromBom(byte[] data, out int length)
		{
			length = 0;
			if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
			{
				length = 3;
				return Encoding.UTF8;
			}
			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
			{
				length = 2;
				return Encoding.Unicode;
			}
			if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
			{
				length = 2;
				return Encoding.BigEndianUnicode;
			}
			return null;
		}

		private static Encoding FromCharset(Regex regex, string text, string url)
		{
			if (string.IsNullOrEmpty(text))
				return null;
			Match match = regex.Match(text);
			if (!match.Success)
				return null;
			try
			{
				return Encoding.GetEncoding(match.Groups[1].Value);
			}
			catch (ArgumentException)
			{
				Trace.TraceWarning("Unknown charset '{0}' in {1}.", match.Groups[1].Value, url);
				return null;
			}
		}
	}
}
