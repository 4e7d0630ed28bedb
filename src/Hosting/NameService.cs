namespace Telerik.Cms.Hosting
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using System.Web.UI;
	using Telerik.Cms.Resources;

	/// <summary>
	/// Names new controls after their type with the first free number, e.g. "Label1", "Label2".
	/// </summary>
	public class NameService : INameCreationService
	{
		public string CreateName(IContainer container, Type dataType)
		{
			for (int i = 1; ; i++)
			{
				string name = dataType.Name + i.ToString();
				if (!IsInUse(container, name))
					return name;
			}
		}

		/// <summary>
		/// A valid name is a control ID: a letter or '_' followed by letters, digits or '_'.
		/// </summary>
		public bool IsValidName(string name)
		{
			if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
				return false;
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != '_')
					return false;
			}
			return true;
		}

		public void ValidateName(string name)
		{
			if (!this.IsValidName(name))
				throw new ArgumentException(Messages.InvalidName, "name");
		}

		private static bool IsInUse(IContainer container, string name)
		{
			if (container == null)
				return false;
			DesignerHost host = container as DesignerHost;
			if (host != null && host.ComponentNames.Contains(name.ToLower()))
				return true;
			foreach (IComponent component in container.Components)
			{
				Control control = component as Control;
				if ((control != null && string.Equals(control.ID, name, StringComparison.OrdinalIgnoreCase))
					|| (component.Site != null && string.Equals(component.Site.Name, name, StringComparison.OrdinalIgnoreCase)))
					return true;
			}
			return false;
		}
	}
}
