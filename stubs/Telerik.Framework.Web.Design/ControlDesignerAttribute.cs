// Stand-in for the Telerik framework library: names the visual designer of a control type.
using System;

namespace Telerik.Framework.Web.Design
{
	/// <summary>Names the ControlDesigner type (assembly-qualified) that edits the marked control type.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ControlDesignerAttribute : Attribute
	{
		private readonly string designerTypeName;

		public ControlDesignerAttribute(string designerTypeName)
		{
			this.designerTypeName = designerTypeName;
		}

		public string DesignerTypeName
		{
			get { return this.designerTypeName; }
		}
	}
}
