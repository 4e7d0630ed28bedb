/*
 * Displays saved page feed settings as read-only text. InitializeSettings stores a string
 * dictionary; CreateChildControls then loads the template from TemplatePath and fills three text
 * controls from the ItemCount, SyndicationType and SelectedPages entries. GetValue turns each raw
 * value into display text, using the same resource captions as the settings editor. The dictionary
 * must be set and hold all three keys before child controls are created, because each entry is
 * read with the indexer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web;
using Telerik.Framework.Rss;


namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Class for the SyndicationView in Desktop
	/// </summary>
	public class RssViewSettingsControl : CompositeControl, IRssViewControl
	{
		#region Nested declarations

		protected class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}


		/// <summary>
		/// Exposes the template's three text controls by ID; each is found on first access, cast to
		/// ITextControl and cached.
		/// </summary>
		protected class ControlContainer : GenericContainer<RssViewSettingsControl>
		{
			#region Fields
			private ITextControl itemCount;
			private ITextControl syndicationType;
			private ITextControl selectedPages;
			#endregion

			public ControlContainer(RssViewSettingsControl owner)
				: base(owner)
			{ }


			#region Properties

			public ITextControl ItemCount
			{
				get
				{
					if (this.itemCount == null)
					{
						this.itemCount = (ITextControl)this.FindRequiredControl<Control>("itemCount");

					}
					return this.itemCount;
				}
			}

			public ITextControl SyndicationType
			{
				get
				{
					if (this.syndicationType == null)
					{
						this.syndicationType = (ITextControl)this.FindRequiredControl<Control>("syndicationType");
					}
					return this.syndicationType;
				}
			}

			public ITextControl SelectedPages
			{
				get
				{
					if (this.selectedPages == null)
					{
						this.selectedPages = (ITextControl)this.FindRequiredControl<Control>("selectedPages");
					}
					return this.selectedPages;
				}
			}
			#endregion
		}
		#endregion

		#region Properties

		public string TemplatePath
		{
			get
			{
				object templatePath = ViewState["TemplatePath"];
				return templatePath != null ?
					(string)templatePath :
					"~/Sitefinity/Admin/ControlTemplates/Pages/RssViewSettingsControl.ascx";
			}
			set
			{
				ViewState["TemplatePath"] = value;
			}
		}
		/// <summary>
		/// Loaded from TemplatePath on first access and reused after that.
		/// </summary>
		public ITemplate ItemTemplate
		{
			get
			{
				if (this.template == null)
				{
					this.template = ControlUtils.GetTemplate<DefaultTemplate>(this.TemplatePath);
				}
				return this.template;
			}
		}
		#endregion

		#region Fields

		private IDictionary<string, string> settings;
		private ITemplate template;
		private ControlContainer container;
		#endregion

		#region Methods
		/// <summary>
		/// Must be called before child controls are created, since CreateChildControls reads the
		/// stored dictionary.
		/// </summary>
		public void InitializeSettings(IDictionary<string, string> rssSettings)
		{
			this.settings = rssSettings;
		}

		protected override void CreateChildControls()
		{
			container = new ControlContainer(this);

			this.ItemTemplate.InstantiateIn(container);
			// Each raw setting is passed through GetValue with its key, and the key picks the
			// formatting rule.
			container.ItemCount.Text = GetValue("ItemCount", settings["ItemCount"]);
			container.SyndicationType.Text = GetValue("SyndicationType", settings["SyndicationType"]);
			container.SelectedPages.Text = GetValue("SelectedPages", settings["SelectedPages"]);



			Controls.Add(container);
		}

		/// <summary>
		/// Gets the selected pages.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private string GetValue(string key, string value)
		{
			// Selects formatting by key; an unknown key yields an empty string.
			switch (key)
			{
				case "ItemCount":
					{
						// An empty or missing count shows the NotSet caption.
						if (string.IsNullOrEmpty(value))
							return Telerik.Cms.Resources.Messages.NotSet;
						else
							return value;

					}
				case "SelectedPages":
					{
						// An empty list means all pages, matching how the settings editor saves
						// that choice.
						if (!string.IsNullOrEmpty(value))
						{
							CmsManager manager = new CmsManager();
							StringBuilder sb = new StringBuilder();
							// Splits the semicolon-joined ID list. The trailing semicolon yields
							// an empty token, which fails GUID parsing and is skipped like any
							// other unparseable token. For example, "A;B;" with both pages found
							// gives "NameA, NameB, ", keeping the final separator.
							foreach (string id in value.Split(';'))
							{
								Guid pageId = Guid.Empty;
								try
								{
									pageId = new Guid(id);
								}
								catch { }
								if (pageId != Guid.Empty)
								{
									IPage page = manager.GetPage(pageId);
									// IDs whose page cannot be loaded are skipped without error.
									if (page != null)
									{
										sb.Append(page.Name);
										sb.Append(", ");
									}
								}
							}
							return sb.ToString();
						}
						else
							return Telerik.Cms.Resources.Messages.AllPages;
					}
				case "SyndicationType":
					{
						if (!string.IsNullOrEmpty(value))
						{
							// Maps stored type names to the captions the settings editor shows; an
							// unrecognized name falls through to the empty string below.
							switch (value)
							{
								case "Content":
									{
										return Telerik.Cms.Resources.Messages.FullDD;
									}
								case "LinkOnly":
									{
										return Telerik.Cms.Resources.Messages.TitleAndUrlDD;
									}
								case "PageDescription":
									{
										return Telerik.Cms.Resources.Messages.TitleAndDescription;
									}
								case "PageOnly":
									{
										return Telerik.Cms.Resources.Messages.TitleOnly;
									}
							}
						}
						else
							return Telerik.Cms.Resources.Messages.NotSet;
						return string.Empty;
					}
			}
			return string.Empty;
		}
		#endregion

	}
}
