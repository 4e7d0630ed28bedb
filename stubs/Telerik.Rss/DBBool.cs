// Stand-in for the Telerik.Rss library: a yes/no value that may be left unstated.
namespace Telerik.Rss
{
	public enum DBBool
	{
		Null,
		False,
		True
	}
}
