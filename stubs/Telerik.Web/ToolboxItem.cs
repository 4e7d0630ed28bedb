// Stand-in for the Telerik.Web library: descriptions of the controls offered in a toolbox.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Telerik.Web
{
	/// <summary>A control offered in a toolbox.</summary>
	public interface IToolboxItem
	{
		string AssemblyName { get; }
		string Icon { get; }
		string TypeName { get; }
		string DisplayName { get; }
		string Description { get; }
		string Company { get; }
		string Section { get; }
	}

	/// <summary>A toolbox entry; made from a type it takes the names from the type and its assembly.</summary>
	public class ToolboxItem : IToolboxItem
	{
		/// <summary>The full name of the control's assembly.</summary>
		protected string assmbName;

		public ToolboxItem()
		{
		}

		public ToolboxItem(Type type)
		{
			assmbName = type.Assembly.FullName;
			TypeName = type.FullName;
			DisplayName = type.Name;
			Description = ((DescriptionAttribute)TypeDescriptor.GetAttributes(type)[typeof(DescriptionAttribute)]).Description;
			AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(AssemblyCompanyAttribute));
			Company = company == null ? null : company.Company;
		}

		public string AssemblyName
		{
			get { return assmbName; }
		}

		public string AssemblyFullName
		{
			get { return assmbName; }
		}

		public string Icon { get; set; }
		public string TypeName { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string Company { get; set; }

		/// <summary>A plain item names no section, so hosts put it in their own.</summary>
		string IToolboxItem.Section
		{
			get { return null; }
		}
	}
}
