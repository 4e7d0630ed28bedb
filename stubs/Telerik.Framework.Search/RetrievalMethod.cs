// Stand-in for the Telerik search library: how the indexer gets a client's content.
namespace Telerik.Framework.Search
{
	/// <summary>How the indexer gets a client's content.</summary>
	public enum RetrievalMethod
	{
		/// <summary>By requesting the URLs over HTTP.</summary>
		Crawl,
		/// <summary>By asking the client for the items.</summary>
		Synchronous
	}
}
