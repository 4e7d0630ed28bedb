namespace Telerik.Cms
{
	/// <summary>
	/// Marks a page class that serves CMS pages to the public.
	/// </summary>
	public interface ICmsEntryPoint
	{
	}
}
