// Stand-in for the Telerik.Localization library: a list of languages shown through item templates.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Localization.WebControls
{
	/// <summary>
	/// Renders its items (text: language name, value: culture name or mapping key) as a list.
	/// Each item is built from a template that holds a control "listItem"; the control gets the
	/// item's text and a data-culture attribute, which LanguageBar.js turns into a postback.
	/// The current UI culture's item uses CurrentItemTemplate, the selected one
	/// SelectedItemTemplate, the others ItemTemplate.
	/// </summary>
	public class LanguageList : ListControl
	{
		private ITemplate itemTemplate;
		private ITemplate selectedItemTemplate;
		private ITemplate currentItemTemplate;

		[Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate ItemTemplate
		{
			get { return this.itemTemplate; }
			set { this.itemTemplate = value; }
		}

		[Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate SelectedItemTemplate
		{
			get { return this.selectedItemTemplate; }
			set { this.selectedItemTemplate = value; }
		}

		[Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate CurrentItemTemplate
		{
			get { return this.currentItemTemplate; }
			set { this.currentItemTemplate = value; }
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Ul; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			this.Controls.Clear();
			for (int i = 0; i < this.Items.Count; i++)
			{
				ListItem item = this.Items[i];
				CultureInfo culture;
				ITemplate template = this.itemTemplate;
				if (LocalizationManager.TryGetCulture(item.Value, out culture) && culture.Equals(CultureInfo.CurrentUICulture) && this.currentItemTemplate != null)
					template = this.currentItemTemplate;
				else if (i == this.SelectedIndex && this.selectedItemTemplate != null)
					template = this.selectedItemTemplate;

				ItemHolder holder = new ItemHolder();
				this.Controls.Add(holder);
				if (template == null)
					continue;
				template.InstantiateIn(holder);
				Control control = holder.FindControl("listItem");
				if (control is HyperLink)
					((HyperLink)control).Text = item.Text;
				else if (control is ITextControl)
					((ITextControl)control).Text = item.Text;
				if (control is IAttributeAccessor)
					((IAttributeAccessor)control).SetAttribute("data-culture", item.Value);
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (Control holder in this.Controls)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				holder.RenderControl(writer);
				writer.RenderEndTag();
			}
		}

		private class ItemHolder : Control, INamingContainer
		{
		}
	}
}
