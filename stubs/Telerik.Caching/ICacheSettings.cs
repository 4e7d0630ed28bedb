// Stand-in for the Telerik.Caching library: how long a cached item is kept.
namespace Telerik.Caching
{
	/// <summary>How long a cached item is kept.</summary>
	public interface ICacheSettings
	{
		/// <summary>Seconds the item is kept.</summary>
		int Duration { get; set; }

		/// <summary>Whether the time runs from the last use rather than from insertion.</summary>
		bool SlidingExpiration { get; set; }
	}
}
