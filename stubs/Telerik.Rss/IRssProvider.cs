// Stand-in for the Telerik.Rss library: a source of feed items that a channel serves.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Telerik.Rss
{
	/// <summary>
	/// A source of feed items. The channel host creates it by type, initializes it with the
	/// channel's settings and asks it for items on each feed request.
	/// </summary>
	public interface IRssProvider
	{
		string Name { get; }

		string Description { get; }

		void Initialize(IDictionary<string, string> settings);

		/// <summary>
		/// The items of the feed; query is the feed request's query string.
		/// </summary>
		IList<RssItem> GetRssItems(NameValueCollection query);
	}
}
