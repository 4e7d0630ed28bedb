// Stand-in for the Telerik.Web.UI library: a dialog that edits one property with a named value editor.
using System;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	public delegate void PropertyValueChangedEventHandler(object source, PropertyValueChangedEventArgs e);

	public class PropertyValueChangedEventArgs : EventArgs
	{
		public PropertyValueChangedEventArgs(string propertyName, object propertyValue)
		{
			PropertyName = propertyName;
			PropertyValue = propertyValue;
		}

		public string PropertyName { get; private set; }
		public object PropertyValue { get; private set; }
	}

	/// <summary>
	/// Show opens a panel over the page with the editor (an IWebUITypeEditor control named by type)
	/// and OK and Cancel links. OK raises PropertyChanged with the editor's value; both close it.
	/// The open editor is kept in view state, so it survives its own postbacks.
	/// </summary>
	public class PropertyEditorDialog : CompositeControl, IWebUITypeEditorHost
	{
		private IWebUITypeEditor editor;

		/// <summary>The control whose property is edited; handed to the editor.</summary>
		public Control TypeContainer { get; set; }

		public event PropertyValueChangedEventHandler PropertyChanged;

		/// <summary>Opens the editor of type <paramref name="editorTypeName"/> on <paramref name="value"/>.</summary>
		public void Show(string propertyName, string editorTypeName, string value, Control host)
		{
			ViewState["Property"] = propertyName;
			ViewState["Editor"] = editorTypeName;
			ChildControlsCreated = false;
			EnsureChildControls();
			editor.EditValue(value);
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			if (editor == null)
				ChildControlsCreated = false;
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			editor = null;
			string typeName = (string)ViewState["Editor"];
			if (string.IsNullOrEmpty(typeName))
				return;
			// Mono's BuildManager.GetType does not take assembly-qualified names; Type.GetType does.
			editor = (IWebUITypeEditor)Activator.CreateInstance(Type.GetType(typeName) ?? BuildManager.GetType(typeName, true));
			editor.TypeContainer = TypeContainer;
			editor.HostControl = this;
			((Control)editor).ID = "editor";
			Controls.Add((Control)editor);
			foreach (string command in new string[] { "OK", "Cancel" })
			{
				LinkButton button = new LinkButton();
				button.ID = command;
				button.Text = command;
				button.CommandName = command;
				button.Command += Button_Command;
				Controls.Add(button);
			}
		}

		private void Button_Command(object sender, CommandEventArgs e)
		{
			if (e.CommandName == "OK" && PropertyChanged != null)
				PropertyChanged(this, new PropertyValueChangedEventArgs((string)ViewState["Property"], editor.Value));
			ViewState.Remove("Editor");
			ChildControlsCreated = false;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "fixed");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Top, "10%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Left, "10%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "2000");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#fff");
			base.AddAttributesToRender(writer);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (editor != null)
				base.Render(writer);
		}
	}
}
