// Stand-in for the Telerik framework library: a control that shows content kept by a provider.
namespace Telerik.Framework.Web.Design
{
	/// <summary>A control that shows content kept by a provider; its content gets its own editor.</summary>
	public interface IContentContainer
	{
		/// <summary>The content shown.</summary>
		object Content { get; set; }

		/// <summary>The provider that keeps the content.</summary>
		string ProviderName { get; set; }
	}
}
