// Stand-in for the Telerik utilities library: reads a public property by reflection.
using System;
using System.Reflection;

namespace Telerik.Utilities.Reflection
{
	/// <summary>Reads a public instance property, found by name (ignoring case), by reflection.</summary>
	public class PropertyAccessor : IPropertyAccessor
	{
		private readonly PropertyInfo property;

		public PropertyAccessor(Type type, string propertyName)
		{
			this.property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (this.property == null)
				throw new ArgumentException(string.Format("{0} has no public property '{1}'.", type.FullName, propertyName), "propertyName");
		}

		public object GetValue(object target)
		{
			return this.property.GetValue(target, null);
		}
	}
}
