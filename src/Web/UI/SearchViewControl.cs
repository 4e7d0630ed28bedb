/*
 * Shows saved search-index settings as read-only text. InitializeSettings stores a string
 * dictionary; CreateChildControls then loads the template from TemplatePath and writes the
 * FireIndexEventOnPagePublished, IndexNonPublicPages and StartingNodeUrl entries into three text
 * controls through GetValue. The dictionary must hold all three keys before child controls are
 * created, because each entry is read with the indexer.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web;

namespace Telerik.Cms.Web.UI
{
	public class SearchViewControl : CompositeControl, Telerik.Framework.Search.ISearchViewControl
	{
		#region Nested declarations
		protected class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}
		/// <summary>
		/// Finds the template's three text controls by ID on first access, casts them to
		/// ITextControl and caches them.
		/// </summary>
		protected class ControlContainer : GenericContainer<SearchViewControl>
		{
			#region Fields
			private ITextControl autoIndex;
			private ITextControl indexNonPublicPages;
			private ITextControl startingNodeUrl;
			#endregion

			public ControlContainer(SearchViewControl owner)
				: base(owner)
			{ }

			#region Properties

			public ITextControl AutoIndex
			{
				get
				{
					if (this.autoIndex == null)
					{
						this.autoIndex = (ITextControl)this.FindRequiredControl<Control>("autoIndex");
					}
					return this.autoIndex;
				}
			}
			public ITextControl IndexNonPublicPages
			{
				get
				{
					if (this.indexNonPublicPages == null)
					{
						this.indexNonPublicPages = (ITextControl)this.FindRequiredControl<Control>("indexNonPublicPages");
					}
					return this.indexNonPublicPages;
				}
			}
			public ITextControl StartingNodeUrl
			{
				get
				{
					if (this.startingNodeUrl == null)
					{
						this.startingNodeUrl = (ITextControl)this.FindRequiredControl<Control>("startingNodeUrl");
					}
					return this.startingNodeUrl;
				}
			}
			#endregion
		}
		#endregion

		#region Fields

		private ControlContainer container;
		private ITemplate itemTemplate;
		private IDictionary<string, string> settings;
		#endregion

		#region Properties

		public string TemplatePath
		{
			get
			{
				object templatePath = ViewState["TemplatePath"];
				return templatePath != null ?
					(string)templatePath :
					"~/Sitefinity/Admin/ControlTemplates/Pages/SearchViewControl.ascx";
			}
			set
			{
				ViewState["TemplatePath"] = value;
			}
		}
		/// <summary>
		/// Loaded from TemplatePath the first time it is read and reused afterwards.
		/// </summary>
		public ITemplate ItemTemplate
		{
			get
			{
				if (this.itemTemplate == null)
				{
					this.itemTemplate = ControlUtils.GetTemplate<DefaultTemplate>(this.TemplatePath);
				}
				return this.itemTemplate;
			}
		}
		#endregion


		#region Methods

		protected override void CreateChildControls()
		{
			container = new ControlContainer(this);
			this.ItemTemplate.InstantiateIn(container);
			// The AutoIndex display is filled from the FireIndexEventOnPagePublished setting, not
			// from a key of the same name.
			container.AutoIndex.Text = GetValue("FireIndexEventOnPagePublished", settings["FireIndexEventOnPagePublished"]);
			container.IndexNonPublicPages.Text = GetValue("IndexNonPublicPages", settings["IndexNonPublicPages"]);
			container.StartingNodeUrl.Text = GetValue("StartingNodeUrl", settings["StartingNodeUrl"]);

			Controls.Add(container);
		}
		private string GetValue(string key, string value)
		{
			switch (key)
			{
				case "FireIndexEventOnPagePublished":
					// Both flag settings are shown exactly as stored, with no translation to
					// captions.
					return value.ToString();
				case "IndexNonPublicPages":
					return value.ToString();
				case "StartingNodeUrl":
					{
						// An empty or missing starting URL is shown as the fixed text All Pages
						// rather than as a resource caption.
						if (!String.IsNullOrEmpty(value))
							return value;
						else
							return "All Pages";
					}
			}
			return "";
		}


		#endregion

		#region ISearchViewControl Members

		/// <summary>
		/// Only stores the reference; call it before child controls are created.
		/// </summary>
		public void InitializeSettings(IDictionary<string, string> indexSettings)
		{
			this.settings = indexSettings;
		}

		#endregion
	}
}
