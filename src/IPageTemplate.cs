namespace Telerik.Cms
{
	/// <summary>
	/// A page template: a named page whose layout other pages use; Pages lists those pages.
	/// </summary>
	public interface IPageTemplate : IPage, IPagesContainer
	{
	}
}
