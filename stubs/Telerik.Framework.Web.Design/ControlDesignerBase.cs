// Stand-in for the Telerik framework library: the base of the panels that edit a control.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Framework.Web.Design
{
	/// <summary>A panel that edits the properties of a control.</summary>
	public abstract class ControlDesignerBase : CompositeControl
	{
		private Control designedControl;
		private Control hostControl;

		/// <summary>The control being edited.</summary>
		public Control DesignedControl
		{
			get { return this.designedControl; }
			set
			{
				this.designedControl = value;
				this.ChildControlsCreated = false;
			}
		}

		/// <summary>The control that hosts this panel.</summary>
		public Control HostControl
		{
			get { return this.hostControl; }
			set { this.hostControl = value; }
		}

		/// <summary>Raised when the panel has changed a property of the control.</summary>
		public event EventHandler<EventArgs> PropertyChanged;

		/// <summary>Writes the edited values to the control before it is saved.</summary>
		public virtual void OnSaving()
		{
		}

		/// <summary>Shows the control's current values again.</summary>
		public virtual void Refresh()
		{
			this.ChildControlsCreated = false;
		}

		protected virtual void OnPropertyChanged(EventArgs e)
		{
			EventHandler<EventArgs> handler = this.PropertyChanged;
			if (handler != null)
				handler(this, e);
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
	}
}
