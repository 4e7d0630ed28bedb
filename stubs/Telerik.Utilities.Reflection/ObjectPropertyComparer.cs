// Stand-in for the Telerik utilities library: orders objects by a property.
using System.Collections;
using System.ComponentModel;

namespace Telerik.Utilities.Reflection
{
	/// <summary>Orders objects by the value a property accessor reads (null first when ascending).</summary>
	public class ObjectPropertyComparer : IComparer
	{
		private readonly IPropertyAccessor accessor;
		private readonly ListSortDirection direction;

		public ObjectPropertyComparer(IPropertyAccessor accessor, ListSortDirection direction)
		{
			this.accessor = accessor;
			this.direction = direction;
		}

		public int Compare(object x, object y)
		{
			int result = Comparer.Default.Compare(this.accessor.GetValue(x), this.accessor.GetValue(y));
			return this.direction == ListSortDirection.Descending ? -result : result;
		}
	}
}
