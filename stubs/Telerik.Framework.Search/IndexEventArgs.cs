// Stand-in for the Telerik search library: a change to the search index.
using System;

namespace Telerik.Framework.Search
{
	/// <summary>
	/// A change a client asks of the index: a command for an item or for URLs, URLs to crawl, or
	/// items to index.
	/// </summary>
	public class IndexEventArgs : EventArgs
	{
		private readonly string command;
		private readonly Guid itemId;
		private readonly string[] urls;
		private readonly IIndexerInfo[] items;

		public IndexEventArgs(string command, Guid itemId)
		{
			this.command = command;
			this.itemId = itemId;
		}

		public IndexEventArgs(string command, string[] urls)
		{
			this.command = command;
			this.urls = urls;
		}

		public IndexEventArgs(string[] urls)
		{
			this.urls = urls;
		}

		public IndexEventArgs(IIndexerInfo[] items)
		{
			this.items = items;
		}

		/// <summary>The command, such as "DeleteIndex"; null when URLs or items are to be added.</summary>
		public string Command
		{
			get { return this.command; }
		}

		public Guid ItemID
		{
			get { return this.itemId; }
		}

		public string[] Urls
		{
			get { return this.urls; }
		}

		public IIndexerInfo[] Items
		{
			get { return this.items; }
		}
	}
}
