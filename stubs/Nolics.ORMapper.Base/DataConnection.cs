// Stand-in for the Nolics.ORMapper.Base library: its per-request data connection set-up.
namespace Nolics.ORMapper.Base
{
	public static class DataConnection
	{
		/// <summary>
		/// Prepares data access for the current web request. The CMS keeps its data without this
		/// library, so there is no connection to prepare and nothing is done.
		/// </summary>
		public static void InitWebRequest()
		{
		}
	}
}
