// Stand-in for the Telerik utilities library: reads a property of objects.
namespace Telerik.Utilities.Reflection
{
	/// <summary>Reads one property of objects.</summary>
	public interface IPropertyAccessor
	{
		object GetValue(object target);
	}
}
