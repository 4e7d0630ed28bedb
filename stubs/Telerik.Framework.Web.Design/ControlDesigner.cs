// Stand-in for the Telerik framework library: the base of the visual designers of controls.
using System;
using System.ComponentModel;
using Telerik.Utilities;

namespace Telerik.Framework.Web.Design
{
	/// <summary>
	/// A visual designer for a control type, named on that type with ControlDesignerAttribute.
	/// </summary>
	public class ControlDesigner : ControlDesignerBase
	{
		/// <summary>Raised when the user is done with the designer and the control is to be saved.</summary>
		public event EventHandler<EventArgs> CloseWindow;

		/// <summary>Creates the designer named on controlType, or returns null when it names none.</summary>
		public static ControlDesigner GetControlDesigner(Type controlType)
		{
			ControlDesignerAttribute attribute = (ControlDesignerAttribute)TypeDescriptor.GetAttributes(controlType)[typeof(ControlDesignerAttribute)];
			if (attribute == null || string.IsNullOrEmpty(attribute.DesignerTypeName))
				return null;
			return (ControlDesigner)Activator.CreateInstance(TypeResolutionService.ResolveType(attribute.DesignerTypeName, true));
		}

		protected virtual void OnCloseWindow(EventArgs e)
		{
			EventHandler<EventArgs> handler = this.CloseWindow;
			if (handler != null)
				handler(this, e);
		}
	}
}
