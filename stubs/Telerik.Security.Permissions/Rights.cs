// Stand-in for the Telerik.Security library: a named set of rights.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Telerik.Security.Permissions
{
	/// <summary>
	/// An ordered list of right keys; the right at index i has the bit value 1 &lt;&lt; i.
	/// </summary>
	public class Rights
	{
		protected List<string> keys = new List<string>();

		/// <summary>
		/// Starts with the keys of the class's [LocalRight] static properties, in order of value.
		/// </summary>
		protected Rights()
		{
			SortedList<int, string> named = new SortedList<int, string>();
			foreach (PropertyInfo property in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
			{
				LocalRightAttribute attribute = (LocalRightAttribute)Attribute.GetCustomAttribute(property, typeof(LocalRightAttribute));
				if (attribute != null)
					named.Add((int)property.GetValue(null, null), attribute.Name);
			}
			this.keys.AddRange(named.Values);
		}

		public ReadOnlyCollection<string> Keys
		{
			get { return this.keys.AsReadOnly(); }
		}

		/// <summary>
		/// The bit value of the right with the key.
		/// </summary>
		public int GetValue(string key)
		{
			int index = this.keys.IndexOf(key);
			if (index < 0)
				throw new ArgumentException("Unknown right: " + key, "key");
			return 1 << index;
		}
	}
}
