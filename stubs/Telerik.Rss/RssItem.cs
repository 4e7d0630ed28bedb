// Stand-in for the Telerik.Rss library: an item of a feed.
using System;

namespace Telerik.Rss
{
	/// <summary>
	/// A feed item, as in an RSS 2.0 &lt;item&gt;.
	/// </summary>
	public class RssItem
	{
		private DateTime pubDate;
		private string title;
		private RssGuid guid;
		private Uri link;
		private string description;

		public DateTime PubDate
		{
			get { return this.pubDate; }
			set { this.pubDate = value; }
		}

		public string Title
		{
			get { return this.title; }
			set { this.title = value; }
		}

		public RssGuid Guid
		{
			get { return this.guid; }
			set { this.guid = value; }
		}

		public Uri Link
		{
			get { return this.link; }
			set { this.link = value; }
		}

		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}
	}
}
