// Stand-in for the Telerik search library: a source of content for the search index.
using System;
using System.Collections.Generic;

namespace Telerik.Framework.Search
{
	/// <summary>A source of content for the search index, configured with name/value settings.</summary>
	public interface IIndexingServiceClient
	{
		string Name { get; }

		string Description { get; }

		/// <summary>Applies the client's settings.</summary>
		void Initialize(IDictionary<string, string> settings);

		/// <summary>URLs the indexer should crawl.</summary>
		string[] GetUrlsToIndex();

		/// <summary>Items the indexer should index.</summary>
		IIndexerInfo[] GetContentToIndex();

		/// <summary>Raised when items are to be added to or removed from the index.</summary>
		event EventHandler<IndexEventArgs> Index;
	}

	/// <summary>A client that holds resources to be released when the indexer is done with it.</summary>
	public interface IIndexingServiceClientExtended : IIndexingServiceClient
	{
		void DisposeResources();
	}
}
