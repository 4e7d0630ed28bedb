// Stand-in for the Telerik framework library: the panel that lists a control's properties for editing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Utilities;
using Telerik.Web.UI;

namespace Telerik.Framework.Web.Design
{
	/// <summary>
	/// Lists the browsable, writable properties of the designed control, one editor a row: the web
	/// editor the property names with WebEditorAttribute, a check box for booleans, a list for
	/// enums, or a text box for any type that converts to and from text.
	/// It is the host of the web editors it shows.
	/// </summary>
	public class PropertyView : ControlDesignerBase, IWebUITypeEditorHost
	{
		private readonly Dictionary<PropertyDescriptor, Control> editors = new Dictionary<PropertyDescriptor, Control>();

		/// <summary>Values chosen in web editors (with their dependent properties), kept until saved.</summary>
		private Hashtable EditedValues
		{
			get
			{
				Hashtable values = (Hashtable)this.ViewState["values"];
				if (values == null)
					this.ViewState["values"] = values = new Hashtable();
				return values;
			}
		}

		public override void OnSaving()
		{
			this.EnsureChildControls();
			Control target = this.DesignedControl;
			if (target == null)
				return;
			this.ApplyEditedValues(target);
			foreach (KeyValuePair<PropertyDescriptor, Control> pair in this.editors)
			{
				if (pair.Value is IWebUITypeEditor)
					continue;
				object value = ReadEditor(pair.Key, pair.Value);
				if (!object.Equals(value, pair.Key.GetValue(target)))
					pair.Key.SetValue(target, value);
			}
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			this.editors.Clear();
			Control target = this.DesignedControl;
			if (target == null)
				return;

			this.ApplyEditedValues(target);
			Table table = new Table();
			table.CssClass = "propertyView";
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(target))
			{
				if (!property.IsBrowsable || property.IsReadOnly || property.DesignTimeOnly)
					continue;
				Control editor = this.CreateEditor(property, target);
				if (editor == null)
					continue;
				editor.ID = "p_" + property.Name;

				TableRow row = new TableRow();
				TableCell label = new TableCell();
				label.Text = HttpUtility.HtmlEncode(property.DisplayName);
				label.ToolTip = property.Description;
				TableCell cell = new TableCell();
				cell.Controls.Add(editor);
				row.Cells.Add(label);
				row.Cells.Add(cell);
				table.Rows.Add(row);
				this.editors.Add(property, editor);
			}
			this.Controls.Add(table);
		}

		private Control CreateEditor(PropertyDescriptor property, Control target)
		{
			Type type = property.PropertyType;
			object value = property.GetValue(target);

			WebEditorAttribute webEditor = (WebEditorAttribute)property.Attributes[typeof(WebEditorAttribute)];
			if (webEditor != null && !string.IsNullOrEmpty(webEditor.EditorTypeName))
			{
				IWebUITypeEditor editor = (IWebUITypeEditor)Activator.CreateInstance(TypeResolutionService.ResolveType(webEditor.EditorTypeName, true));
				editor.TypeContainer = target;
				editor.HostControl = this;
				editor.EditValue(value);
				editor.ValueChanged += delegate(object sender, ValueChangedEventArgs e) { this.WebEditorChanged(property, (IWebUITypeEditor)sender, e); };
				return (Control)editor;
			}

			EventHandler changed = delegate(object sender, EventArgs e) { this.EditorChanged(property, (Control)sender); };
			if (type == typeof(bool))
			{
				CheckBox box = new CheckBox();
				box.Checked = (bool)value;
				box.CheckedChanged += changed;
				return box;
			}
			if (type.IsEnum && !type.IsDefined(typeof(FlagsAttribute), false))
			{
				DropDownList list = new DropDownList();
				foreach (string name in Enum.GetNames(type))
					list.Items.Add(name);
				ListItem item = list.Items.FindByValue(Convert.ToString(value, CultureInfo.InvariantCulture));
				if (item != null)
					item.Selected = true;
				list.SelectedIndexChanged += changed;
				return list;
			}
			TypeConverter converter = property.Converter;
			if (converter != null && converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string)))
			{
				TextBox box = new TextBox();
				box.Text = converter.ConvertToInvariantString(value);
				box.TextChanged += changed;
				return box;
			}
			return null;
		}

		private static object ReadEditor(PropertyDescriptor property, Control editor)
		{
			if (editor is CheckBox)
				return ((CheckBox)editor).Checked;
			if (editor is DropDownList)
				return Enum.Parse(property.PropertyType, ((DropDownList)editor).SelectedValue);
			return property.Converter.ConvertFromInvariantString(((TextBox)editor).Text);
		}

		private void EditorChanged(PropertyDescriptor property, Control editor)
		{
			try
			{
				property.SetValue(this.DesignedControl, ReadEditor(property, editor));
			}
			catch (Exception)
			{
				// An invalid value stays in the editor; OnSaving reports it.
				return;
			}
			this.OnPropertyChanged(EventArgs.Empty);
		}

		private void WebEditorChanged(PropertyDescriptor property, IWebUITypeEditor editor, ValueChangedEventArgs e)
		{
			Hashtable values = this.EditedValues;
			values[property.Name] = e.Value;
			IControlPropertyEditor dependent = editor as IControlPropertyEditor;
			if (dependent != null && dependent.DependentProperties != null)
			{
				foreach (KeyValuePair<string, object> pair in dependent.DependentProperties)
					values[pair.Key] = pair.Value;
			}
			this.ApplyEditedValues(this.DesignedControl);
			this.OnPropertyChanged(EventArgs.Empty);
		}

		private void ApplyEditedValues(Control target)
		{
			Hashtable values = (Hashtable)this.ViewState["values"];
			if (values == null)
				return;
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(target);
			foreach (DictionaryEntry entry in values)
			{
				PropertyDescriptor property = properties[(string)entry.Key];
				if (property == null || property.IsReadOnly)
					continue;
				object value = entry.Value;
				if (value != null && !property.PropertyType.IsInstanceOfType(value))
					value = property.Converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
				property.SetValue(target, value);
			}
		}
	}
}
