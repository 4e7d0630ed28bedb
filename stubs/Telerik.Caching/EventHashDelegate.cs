// Stand-in for the Telerik.Caching library: maps a command to the key of the dependencies it expires.
namespace Telerik.Caching
{
	/// <summary>Returns the key of the cache dependencies that the command expires.</summary>
	public delegate int EventHashDelegate(object sender, ExecutedEventArgs args);
}
