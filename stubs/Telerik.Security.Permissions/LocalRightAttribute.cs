// Stand-in for the Telerik.Security library: names a right of a Rights class.
using System;

namespace Telerik.Security.Permissions
{
	/// <summary>
	/// Marks a static int property of a Rights class as the right with this key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class LocalRightAttribute : Attribute
	{
		private readonly string name;

		public LocalRightAttribute(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return this.name; }
		}
	}
}
