// Stand-in for the Telerik.Web.UI library: controls that edit one property value.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>The control or dialog that shows a value editor.</summary>
	public interface IWebUITypeEditorHost
	{
	}

	/// <summary>A control that edits a value of the control in TypeContainer.</summary>
	public interface IWebUITypeEditor
	{
		Control TypeContainer { get; set; }
		IWebUITypeEditorHost HostControl { get; set; }
		/// <summary>The value as edited so far.</summary>
		object Value { get; }
		event EventHandler<ValueChangedEventArgs> ValueChanged;
		/// <summary>Starts editing the value.</summary>
		void EditValue(object value);
	}

	/// <summary>An editor that sets other properties of the edited control besides its own value.</summary>
	public interface IControlPropertyEditor
	{
		IDictionary<string, object> DependentProperties { get; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(object value, string providerName)
		{
			Value = value;
			ProviderName = providerName;
		}

		public object Value { get; private set; }
		/// <summary>The provider the value comes from, or null.</summary>
		public string ProviderName { get; private set; }
	}

	/// <summary>Names the IWebUITypeEditor ("Namespace.Type, Assembly") that edits the property it marks.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class WebEditorAttribute : Attribute
	{
		public WebEditorAttribute(string editorTypeName)
		{
			EditorTypeName = editorTypeName;
		}

		public string EditorTypeName { get; private set; }
	}

	/// <summary>
	/// The base of value editors; by default the value is kept in view state. After a postback has
	/// changed Value (e.g. a node picked in a tree), ValueChanged is raised before the page renders.
	/// </summary>
	public abstract class WebUITypeEditor<T> : CompositeControl, IWebUITypeEditor
	{
		public Control TypeContainer { get; set; }
		public IWebUITypeEditorHost HostControl { get; set; }

		public virtual T Value
		{
			get { return ViewState["Value"] is T ? (T)ViewState["Value"] : default(T); }
			set { ViewState["Value"] = value; }
		}

		object IWebUITypeEditor.Value
		{
			get { return Value; }
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		/// <summary>Sets Value, converting a value of another type (e.g. a string) to T.</summary>
		public virtual void EditValue(object value)
		{
			if (value == null)
				Value = default(T);
			else if (value is T)
				Value = (T)value;
			else
				Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(value);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			object value = Value;
			// Wrapped in an array so that a shown null differs from nothing shown yet.
			object[] shown = (object[])ViewState["ShownValue"];
			if (shown != null && !object.Equals(shown[0], value))
				OnValueChanged(new ValueChangedEventArgs(value, null));
			ViewState["ShownValue"] = new object[] { value };
		}

		protected virtual void OnValueChanged(ValueChangedEventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}
	}
}
