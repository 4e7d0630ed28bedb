// Stand-in for the Telerik.Caching library: cached output that writes itself.
using System.Web;

namespace Telerik.Caching
{
	/// <summary>Cached output that writes itself to the response.</summary>
	public abstract class CustomResponseDataWriter
	{
		public abstract void Write(HttpResponse response);
	}
}
