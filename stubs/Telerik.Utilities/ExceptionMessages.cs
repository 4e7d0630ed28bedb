// Stand-in for the Telerik utilities library: shared exception messages.
namespace Telerik.Utilities
{
	/// <summary>Shared exception messages.</summary>
	public static class ExceptionMessages
	{
		public const string CustomServiceEmpty = "The custom service type is not specified.";
	}
}
