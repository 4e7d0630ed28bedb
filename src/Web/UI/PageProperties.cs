/*
 * Shows and saves the properties of a CMS page or template in one of three modes: inserting a new
 * page, editing an existing one, or adding a language version. A public call (Insert, Select or
 * AddLanguageVersion) sets the mode, and a mode change forces the child controls to be rebuilt
 * from the matching template inside a nested container. That container looks up the template's
 * fields by ID. The mode and page ID are kept in control state, so the same template is rebuilt on
 * postback. There the container's Submit command copies field values back onto the page, checks
 * permissions and name rules, saves through the manager, and then redirects or raises Updated.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Telerik.Cms.Web.UI
{
	[ToolboxData("<{0}:PageProperties runat=server></{0}:PageProperties>")]
	public class PageProperties : System.Web.UI.WebControls.CompositeControl
	{
			#region helper classes

		/// <summary>
		/// Naming container that holds the instantiated template and resolves its fields by ID. A
		/// field the template lacks stays null, so callers check for null before using most of
		/// them. The editable fields are resolved together by LoadOptionalProperties, while the
		/// labels and the multi-view are each looked up on first access.
		/// </summary>
		private class EditPageContainer : Telerik.Cms.Web.UI.GenericContainer<PageProperties>
		{
			System.Web.UI.WebControls.MultiView propertiesMultiView = null;

			System.Web.UI.ITextControl pageName = null;
			System.Web.UI.IEditableTextControl menuLabel = null;
			System.Web.UI.IEditableTextControl title = null;
			System.Web.UI.IEditableTextControl description = null;
			System.Web.UI.IEditableTextControl keywords = null;
			System.Web.UI.IEditableTextControl externalUrl = null;
			UrlFieldsPanel urlFields = null;
			HeaderTags headerTags = null;

			System.Web.UI.WebControls.RadioButtonList navigable = null;
			System.Web.UI.WebControls.RadioButtonList pageTypeOptions = null;
			System.Web.UI.WebControls.RadioButtonList group = null;
			System.Web.UI.WebControls.RadioButtonList denyAnonymous = null;
			System.Web.UI.WebControls.RadioButtonList ssl = null;

			CacheSettingsControl cacheSettings = null;
			System.Web.UI.ICheckBoxControl disableViewState = null;
			System.Web.UI.WebControls.RadioButtonList indexing = null;

			System.Web.UI.WebControls.BaseValidator _pageNameRequired = null;
			/// <summary>
			/// Guards LoadOptionalProperties so the lookups, the yes/no item filling and the event
			/// wiring happen once per container instance. A new container is created whenever child
			/// controls are rebuilt, so each rebuild loads again.
			/// </summary>
			private bool optionalLoaded = false;

			System.Web.UI.WebControls.IButtonControl submitButton = null;
			System.Web.UI.WebControls.IButtonControl addUrlButton = null;
			
			System.Web.UI.Control extPageContentHolder = null;
			System.Web.UI.Control cmsPageContentHolder = null;
			System.Web.UI.Control groupPageContentHolder = null;

			public EditPageContainer(PageProperties owner)
				: base(owner, true)
			{ }

			#region optional properties

			/// <summary>
			/// Optional multi-view. View 0 holds the editable form; view 1 is activated when the
			/// current user fails the permission check in Select or AddLanguageVersion.
			/// </summary>
			public System.Web.UI.WebControls.MultiView PropertiesMultiView
			{
				get
				{
					if (this.propertiesMultiView == null)
					{
						this.propertiesMultiView = FindOptionalControl<System.Web.UI.WebControls.MultiView>("EditPropertiesMultiView");
					}
					return this.propertiesMultiView;
				 }
			}

			/// <summary>
			/// Looked up with true as the last argument, unlike the optional fields, which pass
			/// false. Callers in this class use the result without a null check. The setter
			/// replaces the cached control.
			/// </summary>
			public System.Web.UI.ITextControl PageName
			{
				get 
				{
					if (this.pageName == null)
					{
						pageName = (System.Web.UI.ITextControl)this.FindControl(typeof(System.Web.UI.ITextControl), "PageName", true);
					}
					return this.pageName;
				}
				set { this.pageName = value; }
			}

			/// <summary>
			/// This getter and the similar ones below call LoadOptionalProperties first. They
			/// should be read only after the template is instantiated in the container, because the
			/// load runs once and keeps whatever it found at that moment.
			/// </summary>
			public System.Web.UI.IEditableTextControl MenuLabel
			{
				get
				{
					this.LoadOptionalProperties();
					return this.menuLabel;
				}
			}

			public System.Web.UI.IEditableTextControl ExternalUrl
			{
				get
				{
					this.LoadOptionalProperties();
					return this.externalUrl;
				}
			}

			public System.Web.UI.IEditableTextControl Title
			{
				get
				{
					this.LoadOptionalProperties();
					return this.title;
				}
			}

			public System.Web.UI.IEditableTextControl Description
			{
				get
				{
					this.LoadOptionalProperties();
					return this.description;
				}
			}

			public System.Web.UI.IEditableTextControl Keywords
			{
				get
				{
					this.LoadOptionalProperties();
					return this.keywords;
				}
			}

			public System.Web.UI.WebControls.RadioButtonList Navigable
			{
				get
				{
					this.LoadOptionalProperties();
					return this.navigable;
				}
			}

			public System.Web.UI.WebControls.RadioButtonList DenyAnonymous
			{
				get
				{
					this.LoadOptionalProperties();
					return this.denyAnonymous;
				}
			}

			public System.Web.UI.WebControls.RadioButtonList Ssl
			{
				get
				{
					this.LoadOptionalProperties();
					return this.ssl;
				}
			}

			public System.Web.UI.ICheckBoxControl DisableViewState
			{
				get
				{
					this.LoadOptionalProperties();
					return this.disableViewState;
				}
			}

			public CacheSettingsControl Caching
			{
				get
				{
					this.LoadOptionalProperties();
					return this.cacheSettings;
				}
			}

			public System.Web.UI.WebControls.RadioButtonList Indexing
			{
				get
				{
					this.LoadOptionalProperties();
					return this.indexing;
				}
			}

			public UrlFieldsPanel UrlFields
			{
				get
				{
					this.LoadOptionalProperties();
					return this.urlFields;
				}
			}

			public HeaderTags HeaderTags
			{
				get
				{
					this.LoadOptionalProperties();
					return this.headerTags;
				}
			}

			/// <summary>
			/// Each label element below is cached after the first successful lookup. A missing
			/// element returns null and is searched for again on the next access.
			/// </summary>
			private System.Web.UI.HtmlControls.HtmlGenericControl pageNameLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl PageNameLabel
			{
				get
				{
					if (this.pageNameLabel == null)
					{
						this.pageNameLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("PageNameLabel");
					}
					return this.pageNameLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl menuLbl = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl MenuLbl
			{
				get
				{
					if (this.menuLbl == null)
					{
						this.menuLbl = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("MenuLbl");
					}
					return this.menuLbl;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl navigableLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl NavigableLabel
			{
				get
				{
					if (this.navigableLabel == null)
					{
						this.navigableLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("NavigableLabel");
					}
					return this.navigableLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl pageTypeLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl PageTypeLabel
			{
				get
				{
					if (this.pageTypeLabel == null)
					{
						this.pageTypeLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("PageTypeLabel");
					}
					return this.pageTypeLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl titleLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl TitleLabel
			{
				get
				{
					if (this.titleLabel == null)
					{
						this.titleLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("TitleLabel");
					}
					return this.titleLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl descriptionLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl DescriptionLabel
			{
				get
				{
					if (this.descriptionLabel == null)
					{
						this.descriptionLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("DescriptionLabel");
					}
					return this.descriptionLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl keywordsLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl KeywordsLabel
			{
				get
				{
					if (this.keywordsLabel == null)
					{
						this.keywordsLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("KeywordsLabel");
					}
					return this.keywordsLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl securityLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl SecurityLabel
			{
				get
				{
					if (this.securityLabel == null)
					{
						this.securityLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("SecurityLabel");
					}
					return this.securityLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl performanceLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl PerformanceLabel
			{
				get
				{
					if (this.performanceLabel == null)
					{
						this.performanceLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("PerformanceLabel");
					}
					return this.performanceLabel;
				}
			}

			private System.Web.UI.HtmlControls.HtmlGenericControl pageUrlsLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl PageUrlsLabel
			{
				get
				{
					if (this.pageUrlsLabel == null)
					{
						this.pageUrlsLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("PageUrlsLabel");
					}
					return this.pageUrlsLabel;
				}
			}			

			private System.Web.UI.HtmlControls.HtmlGenericControl headTagsLabel = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl HeadTagsLabel
			{
				get
				{
					if (this.headTagsLabel == null)
					{
						this.headTagsLabel = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("HeadTagsLabel");
					}
					return this.headTagsLabel;
				}
			}

			/// <summary>
			/// Wrapper element for the help section; CreateChildControls sets its visibility from a
			/// personalization value.
			/// </summary>
			private System.Web.UI.HtmlControls.HtmlGenericControl faqSection = null;
			public System.Web.UI.HtmlControls.HtmlGenericControl FaqSection
			{
				get
				{
					if (this.faqSection == null)
					{
						this.faqSection = FindOptionalControl<System.Web.UI.HtmlControls.HtmlGenericControl>("divFaq");
					}
					return this.faqSection;
				}
			}

			/// <summary>
			/// Writes into an optional control with the ID "message"; when there is no such
			/// control, the call does nothing. View state is turned off on it, so the text is not
			/// restored on the next postback.
			/// </summary>
			public void SetMessage(string text, bool error)
			{
				MessageControl message = FindOptionalControl<MessageControl>("message");
				if (message != null)
				{
					message.EnableViewState = false;
					message.Message = text;
					message.Mode = error ? MessageMode.Error : MessageMode.Info;
				}
			}

			/// <summary>
			/// Resolves the optional fields in one pass. Yes/no lists get their items only when the
			/// template declared none, so items written in the markup are kept and repeated calls
			/// add no duplicates.
			/// </summary>
			public void LoadOptionalProperties()
			{
				if (this.optionalLoaded)
					return;

				// Gives the extension element the site's page extension text. The explicit cast
				// throws if the control found does not implement ITextControl.
				System.Web.UI.ITextControl pageExtension = (System.Web.UI.ITextControl) FindOptionalControl<Control>("pageExtension");
				if (pageExtension != null)
					pageExtension.Text = Telerik.Cms.Web.UrlHelper.PageExtension;

				this.menuLabel = ((System.Web.UI.IEditableTextControl) this.FindControl(typeof(System.Web.UI.IEditableTextControl), "MenuLabel", false));
				this.title = ((System.Web.UI.IEditableTextControl) this.FindControl(typeof(System.Web.UI.IEditableTextControl), "Title", false));
				this.description = ((System.Web.UI.IEditableTextControl) this.FindControl(typeof(System.Web.UI.IEditableTextControl), "Description", false));
				this.keywords = ((System.Web.UI.IEditableTextControl) this.FindControl(typeof(System.Web.UI.IEditableTextControl), "Keywords", false));

				this.navigable = ((System.Web.UI.WebControls.RadioButtonList) this.FindControl(typeof (System.Web.UI.WebControls.RadioButtonList), "Navigable", false));
				// Items are added only to an empty list, so a template that supplies its own items
				// keeps them.
				if (this.navigable != null && this.navigable.Items.Count == 0)
				{
					SetRadioYesNoOptions(this.navigable);
				}

				this.denyAnonymous = ((System.Web.UI.WebControls.RadioButtonList) this.FindControl(typeof (System.Web.UI.WebControls.RadioButtonList), "DenyAnonymous", false));
				if (this.denyAnonymous != null && this.denyAnonymous.Items.Count == 0)
				{
					SetRadioYesNoOptions(this.denyAnonymous);
				}

				this.ssl = ((System.Web.UI.WebControls.RadioButtonList) this.FindControl(typeof (System.Web.UI.WebControls.RadioButtonList), "ssl", false));
				if (this.ssl != null && this.ssl.Items.Count == 0)
				{
					SetRadioYesNoOptions(this.ssl);
				}

				this.cacheSettings = (Telerik.Cms.Web.UI.CacheSettingsControl) this.FindControl(typeof (Telerik.Cms.Web.UI.CacheSettingsControl), "cacheSettings", false);
				this.disableViewState = (System.Web.UI.ICheckBoxControl) this.FindControl(typeof (System.Web.UI.ICheckBoxControl), "disableViewState", false);
				this.indexing = (System.Web.UI.WebControls.RadioButtonList) this.FindControl(typeof (System.Web.UI.WebControls.RadioButtonList), "indexing", false);
				if (this.indexing != null && this.indexing.Items.Count == 0)
				{
					SetRadioYesNoOptions(this.indexing);
				}

				this.urlFields = ((UrlFieldsPanel) this.FindControl(typeof(UrlFieldsPanel), "UrlFields", false));
				this.headerTags = ((HeaderTags) this.FindControl(typeof(HeaderTags), "HeaderTags", false));

				// The page-type selector is kept only when the template also offers an ExternalURL
				// field. Without that field the list is hidden and set to null, which makes
				// SupportsPageTypes false.
				this.pageTypeOptions = ((System.Web.UI.WebControls.RadioButtonList) this.FindControl(typeof (System.Web.UI.WebControls.RadioButtonList), "PageTypeOptions", false));
				if (this.pageTypeOptions != null)
				{
					this.externalUrl = ((System.Web.UI.IEditableTextControl) this.FindControl(typeof(System.Web.UI.IEditableTextControl), "ExternalURL", false));
					if (this.externalUrl == null)
					{
						this.pageTypeOptions.Visible = false;
						this.pageTypeOptions = null;
					}
					else
					{
						if (this.pageTypeOptions.Items.Count == 0)
						{
							this.pageTypeOptions.RepeatDirection = RepeatDirection.Horizontal;
							this.pageTypeOptions.RepeatLayout = RepeatLayout.Flow;

							// Each item shows the enum name and carries the enum's numeric value,
							// which pageTypeOptions_SelectedIndexChanged and
							// GetSelectedCmsPageType parse back with int.Parse.
							this.pageTypeOptions.Items.Add(new ListItem(CmsPageType.ContentPage.ToString(), ((int)CmsPageType.ContentPage).ToString()));
							this.pageTypeOptions.Items.Add(new ListItem(CmsPageType.Group.ToString(), ((int)CmsPageType.Group).ToString()));
							this.pageTypeOptions.Items.Add(new ListItem(CmsPageType.ExternalUrl.ToString(), ((int)CmsPageType.ExternalUrl).ToString()));
						}
						// Auto postback plus this handler makes a change of page type post back at
						// once, so the matching groups of fields are shown. The handler is
						// attached again on each load because every rebuilt container is a new
						// object.
						this.pageTypeOptions.AutoPostBack = true;
						this.pageTypeOptions.SelectedIndexChanged += new EventHandler(pageTypeOptions_SelectedIndexChanged);
					}
				}

				this.optionalLoaded = true;			
			}

			
			/// <summary>
			/// Shows the field groups for the given type and also selects the matching item in the
			/// page-type list.
			/// </summary>
			public void SetPageTypeView(CmsPageType pageType)
			{
				this.SetPageTypeView(pageType, true);
			}
			/// <summary>
			/// Passes false because the list already holds the user's choice; only the visible
			/// groups need to follow it.
			/// </summary>
			private void pageTypeOptions_SelectedIndexChanged(object sender, EventArgs e)
			{
				CmsPageType cmsPageType = (CmsPageType)int.Parse(this.pageTypeOptions.SelectedValue);
				this.SetPageTypeView(cmsPageType, false);
			}

			/// <summary>
			/// Toggles numbered groups of template controls by key prefix. External URL shows
			/// extCont, comCont and idxCont and hides normCont, normgroupCont and groupCont. Group
			/// shows normgroupCont and groupCont and hides extCont, normCont and idxCont. Any other
			/// type shows normgroupCont, normCont and idxCont and hides extCont and groupCont.
			/// comCont is set only in the external branch.
			/// </summary>
			public void SetPageTypeView(CmsPageType pageType, bool setRadio)
			{
				if ( pageType == CmsPageType.ExternalUrl)
				{
					this.ShowHideControls("extCont", true);
					this.ShowHideControls("normCont", false);
					this.ShowHideControls("normgroupCont", false);
					this.ShowHideControls("groupCont", false);
					this.ShowHideControls("comCont", true);
					this.ShowHideControls("idxCont", true);
				}
				else
				{
					this.ShowHideControls("extCont", false);
					this.ShowHideControls("normgroupCont", true);
					if (pageType == CmsPageType.Group)
					{
						this.ShowHideControls("groupCont", true);
						this.ShowHideControls("normCont", false);
						this.ShowHideControls("idxCont", false);
					}
					else
					{
						this.ShowHideControls("normCont", true);
						this.ShowHideControls("groupCont", false);
						this.ShowHideControls("idxCont", true);
					}

				}

				// Clearing the selection first leaves at most one item selected. If no item has
				// the type's numeric value, the list ends with nothing selected.
				if (setRadio && pageTypeOptions != null)
				{
					this.pageTypeOptions.SelectedIndex = -1;
					ListItem item = pageTypeOptions.Items.FindByValue(((int)pageType).ToString());
					if (item != null)
					{
						item.Selected = true;
					}
				}
			}

			/// <summary>
			/// Walks controls named key0, key1, key2 and so on in the template container and stops
			/// at the first missing index. For example, with extCont0 and extCont1 present but
			/// extCont2 absent, an extCont3 would never be reached, so numbering must run unbroken
			/// from zero.
			/// </summary>
			private void ShowHideControls(string key, bool show)
			{
				int i = 0;
				while (true)
				{
					Control control = this.TemplateContainer.FindControl(key + i.ToString());
					if (control == null) break;
					control.Visible = show;
					i++;
				}
			}

			/// <summary>
			/// Without a usable selector, every page counts as a content page. Otherwise the
			/// selected value is parsed as the enum's number, which expects an item to be selected.
			/// </summary>
			public CmsPageType GetSelectedCmsPageType()
			{
				if (this.SupportsPageTypes)
				{
					return (CmsPageType) int.Parse(pageTypeOptions.SelectedValue);
				}

				return CmsPageType.ContentPage;
			}

			/// <summary>
			/// Fills a list with a localized Yes carrying "1" and No carrying "0", laid out inline.
			/// GetControlBooleanValue and SetControlBooleanValue rely on these values.
			/// </summary>
			private void SetRadioYesNoOptions(System.Web.UI.WebControls.RadioButtonList radioList)
			{
				radioList.RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Horizontal;
				radioList.RepeatLayout = System.Web.UI.WebControls.RepeatLayout.Flow;

				radioList.Items.Add(new ListItem(Telerik.Cms.Resources.Messages.Yes, "1"));
				radioList.Items.Add(new ListItem(Telerik.Cms.Resources.Messages.No, "0"));
			}

			/// <summary>
			/// Returns true only when the selected item's value is "1". The list must have a
			/// selection, since a SelectedIndex of -1 cannot index Items.
			/// </summary>
			public bool GetControlBooleanValue(System.Web.UI.WebControls.ListControl list)
			{
				return list.Items[list.SelectedIndex].Value == "1";
			}

			/// <summary>
			/// Acts only on two-item lists where one of the two items has the value "1"; any other
			/// list is left unchanged. For example, with Yes "1" first and No "0" second, false
			/// selects index 1. With the order reversed, false selects index 0.
			/// </summary>
			public void SetControlBooleanValue(System.Web.UI.WebControls.ListControl list, bool value)
			{
				if (list.Items.Count == 2)
				{
					if (list.Items[0].Value == "1")
					{
						list.SelectedIndex = value ? 0 : 1;
					}
					else if (list.Items[1].Value == "1")
					{
						list.SelectedIndex = value ? 1 : 0;
					}
				}
			}
			#endregion

			#region required properties

			/// <summary>
			/// The lookup is retried while the cached validator is still null; the setter replaces
			/// the cached one.
			/// </summary>
			public System.Web.UI.WebControls.BaseValidator PageNameRequired
			{
				get
				{
					if (this._pageNameRequired == null)
						_pageNameRequired = (System.Web.UI.WebControls.BaseValidator)this.FindControl(typeof(System.Web.UI.WebControls.BaseValidator), "PageNameRequired", false);

					return _pageNameRequired;

				}
				set { this._pageNameRequired = value; }
			}

			#endregion

			/// <summary>
			/// Recursively sets Enabled on web controls that are editable text fields, buttons, URL
			/// panels or header-tag editors. It descends only into PlaceHolder and DropDownPanel
			/// children, so fields nested in any other container keep their state.
			/// </summary>
			public void EnableProperties(bool enable, System.Web.UI.ControlCollection coll)
			{
				foreach (Control control in coll)
				{
					if ((typeof(System.Web.UI.IEditableTextControl).IsAssignableFrom(control.GetType()) ||
						typeof(System.Web.UI.WebControls.IButtonControl).IsAssignableFrom(control.GetType()) ||
						typeof(UrlFieldsPanel).IsAssignableFrom(control.GetType()) ||
						typeof(HeaderTags).IsAssignableFrom(control.GetType()))
						&& typeof(System.Web.UI.WebControls.WebControl).IsAssignableFrom(control.GetType()))
					{
						((System.Web.UI.WebControls.WebControl)control).Enabled = enable;
					}
					else if (typeof(PlaceHolder).IsAssignableFrom(control.GetType()) || typeof(DropDownPanel).IsAssignableFrom(control.GetType()))
					{
						this.EnableProperties(enable, control.Controls);
					}
				}
			}

			/// <summary>
			/// True only when the selector survived LoadOptionalProperties and is visible; reading
			/// it triggers that load.
			/// </summary>
			public bool SupportsPageTypes
			{
				get
				{
					this.LoadOptionalProperties();
					return (this.pageTypeOptions != null && this.pageTypeOptions.Visible);
				}
			}
		}

		/// <summary>
		/// Used as the type argument of GetTemplate in CreateChildControls, one class per mode.
		/// InstantiateIn adds no controls.
		/// </summary>
		private class DefaultEditTemplate : ITemplate
		{
			#region ITemplate Members

			public void InstantiateIn(Control container)
			{
			}

			#endregion
		}

		private class DefaultInsertTemplate : ITemplate
		{
			#region ITemplate Members

			public void InstantiateIn(Control container)
			{
			}

			#endregion
		}


		private class DefaultAddLanguageTemplate : ITemplate
		{
			#region ITemplate Members

			public void InstantiateIn(Control container)
			{
			}

			#endregion
		}
		
		#endregion

		#region private variables
		
		/// <summary>
		/// Identifier of the page shown in the form; set to Guid.Empty by Insert. It is saved in
		/// control state together with viewMode.
		/// </summary>
		Guid pageId;

		/// <summary>
		/// Container for the current template. It is null until CreateChildControls runs in a mode
		/// other than None and is replaced each time child controls are rebuilt.
		/// </summary>
		EditPageContainer editCnt;

		/// <summary>
		/// Host editor: it supplies the manager and the source page, and, when it is a PageEditor,
		/// the site map panel ID. It is null when the parameterless constructor is used.
		/// </summary>
		Telerik.Cms.Web.UI.PageEditorBase parent;
		Telerik.Cms.CmsManager manager;

		/// <summary>
		/// Selects which template is loaded; None builds no child controls.
		/// </summary>
		private enum ViewMode
		{
			None, Insert, Edit, AddLanguage
		}
		private ViewMode viewMode = ViewMode.None;
		#endregion

		#region constructors

		/// <summary>
		/// This constructor is only for visiual studio display
		/// </summary>
		public PageProperties()
		{
			
		}

		public PageProperties(Telerik.Cms.Web.UI.PageEditorBase parent)
		{
			this.parent = parent;
		}

		#endregion

		#region properties

		/// <summary>
		/// The template path can be overridden through view state; when unset, the configured
		/// default is returned. The two following paths use the same pattern.
		/// </summary>
		public string InsertTemplatePath
		{
			get
			{
				if ( this.ViewState["InsertTemplatePath"] != null )
				{
					return (string)this.ViewState["InsertTemplatePath"];
				}
				else
				{
					return Telerik.Cms.Configuration.ConfigHelper.Handler.PagePropertiesInsertTemplate;
				}
			}
			set
			{
				this.ViewState["InsertTemplatePath"] = value;
			}
		}

		public string EditTemplatePath
		{
			get
			{
				if ( this.ViewState["EditTemplatePath"] != null )
				{
					return (string)this.ViewState["EditTemplatePath"];
				}
				else
				{
					return Telerik.Cms.Configuration.ConfigHelper.Handler.PagePropertiesEditTemplate;
				}
			}
			set 
			{
				this.ViewState["EditTemplatePath"] = value;
			}
		}

		public string AddLanguageTemplatePath
		{
			get
			{
				if ( this.ViewState["AddLanguageTemplatePath"] != null )
				{
					return (string)this.ViewState["AddLanguageTemplatePath"];
				}
				else
				{
					return Telerik.Cms.Configuration.ConfigHelper.Handler.PagePropertiesAddLangTemplate;
				}
			}
			set 
			{
				this.ViewState["AddLanguageTemplatePath"] = value;
			}
		}

		/// <summary>
		/// Created on first use. It is shared with the parent editor when there is one; otherwise
		/// this control creates a manager of its own.
		/// </summary>
		public Telerik.Cms.CmsManager Manager
		{
			get
			{
				if (this.manager == null)
				{
					if (this.parent != null)
					{
						this.manager = this.parent.Manager;
					}
					else
					{
						this.manager = new Telerik.Cms.CmsManager();
					}
				}
				return this.manager;
			}
		}

		/// <summary>
		/// Changing the mode marks child controls as not created, so the next EnsureChildControls
		/// discards the current template and loads the one for the new mode. Setting the same mode
		/// keeps the existing controls and their values.
		/// </summary>
		private ViewMode Mode
		{
			get
			{
				return this.viewMode;
			}
			set
			{
				if (this.viewMode != value)
				{
					this.viewMode = value;
					this.ChildControlsCreated = false;
				}
			}
		}

		#endregion
		
		#region public methods

		/// <summary>
		/// Prepares the add-language form for an existing page. It rebuilds the controls, shows the
		/// field groups for the page's type without touching the selector, and chooses the view by
		/// permission. The cast to ICmsPage means page must be a CMS page here.
		/// </summary>
		public void AddLanguageVersion(IPage page, CultureInfo cultureInfo)
		{
			Mode = ViewMode.AddLanguage;
			EnsureChildControls();
			this.pageId = page.ID;

			editCnt.PageName.Text = page.Name;

			editCnt.SetPageTypeView(((ICmsPage)page).PageType, false);

			if (this.editCnt != null)
			{
				// The permission is checked against the editor's source page and needs both
				// ChangeProperties and Modify. This matches the rights editCnt_Command demands
				// when saving in this mode.
				ICmsPage sourcePage = this.parent.GetSourcePage() as ICmsPage;
				if (page != null)
				{
					Telerik.Cms.Security.PagePermission p = new Telerik.Cms.Security.PagePermission(sourcePage, Telerik.Cms.Security.PageRights.ChangeProperties | Telerik.Security.Permissions.CrudRights.Modify);
					bool hasPerm = p.CheckDemand();
					if (this.editCnt.PropertiesMultiView != null)
					{
						if (hasPerm)
						{
							this.editCnt.PropertiesMultiView.ActiveViewIndex = 0;
						}
						else
						{
							this.editCnt.PropertiesMultiView.ActiveViewIndex = 1;
						}
					}
					else
					{
						// Without a multi-view, a user lacking the permission gets the whole
						// container hidden instead of a second view.
						if (!hasPerm)
						{
							this.editCnt.Visible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Resets the form for a new page. It fills defaults from configuration, forces
		/// DenyAnonymous when the site map selection or one of its ancestors denies anonymous
		/// access, and hides the URL editor.
		/// </summary>
		public void Insert()
		{
			Mode = ViewMode.Insert;
			this.EnsureChildControls();
			// Guid.Empty marks that no page exists yet; the page is created on submit.
			this.pageId = System.Guid.Empty;

			ICmsPage curPage = this.GetParentCmsPage();

			if (this.editCnt.Navigable != null)
			{
				this.editCnt.SetControlBooleanValue(this.editCnt.Navigable, Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.Navigable);
			}

			if (this.editCnt.SupportsPageTypes)
				this.editCnt.SetPageTypeView(CmsPageType.ContentPage);

			if (this.editCnt.DenyAnonymous != null)
			{
				bool denyAnon = false;
				// The selected site map page is the parent that editCnt_Command uses for the new
				// page. If it or any of its ancestors denies anonymous users, the option is shown
				// as Yes and locked.
				if (this.IsParentDenyAnonymousSet(curPage))
				{
					denyAnon = true;
					this.editCnt.DenyAnonymous.Enabled = false;
				}
				else
				{
					this.editCnt.DenyAnonymous.Enabled = true;
				}

				this.editCnt.SetControlBooleanValue(this.editCnt.DenyAnonymous, denyAnon);
			}

			if (this.editCnt.Ssl != null)
			{
				this.editCnt.SetControlBooleanValue(this.editCnt.Ssl, Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.RequireSSL);
			}

			if (this.editCnt.DisableViewState != null)
			{
				this.editCnt.DisableViewState.Checked = Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.DisableViewState;
			}

			if (this.editCnt.Caching != null)
			{
				this.editCnt.Caching.SetCacheSettings(this.Manager.Provider.Cache, Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.RequireCaching, null);
			}

			if (this.editCnt.Indexing != null)
			{
				// New pages default to Yes, meaning indexing is allowed; the value is stored
				// inverted as DenyIndexing on submit.
				this.editCnt.SetControlBooleanValue(this.editCnt.Indexing, true);
			}

			if (this.editCnt.SupportsPageTypes)
				this.editCnt.SetPageTypeView(CmsPageType.ContentPage);

			if (this.editCnt.UrlFields != null)
			{
				// The URL editor is hidden during insert; Select fills it for existing pages.
				this.editCnt.UrlFields.Visible = false;
			}
			if (this.editCnt.HeaderTags != null)
			{
				// Binding an empty array makes the header-tag editor show no rows for the new
				// page.
				this.editCnt.HeaderTags.DataSource = new object[0];
				this.editCnt.HeaderTags.DataBind();
			}

			this.SetLanguageLabels();
		}

		/// <summary>
		/// Loads an existing page or template into the edit form. CMS pages fill every field the
		/// template offers and are checked for ChangeProperties. Any other IPage needs the global
		/// EditTemplates right. Header tags are bound in both cases.
		/// </summary>
		public void Select(IPage page)
		{
			Mode = ViewMode.Edit;
			EnsureChildControls();

			this.pageId = page.ID;

			editCnt.PageName.Text = page.Name;

			Telerik.Security.Permissions.ApplicationPermission p;

			Telerik.Cms.ICmsPage cmsPage = page as Telerik.Cms.ICmsPage;
			if (cmsPage != null)
			{
				if (this.editCnt.MenuLabel != null)
				{
					this.editCnt.MenuLabel.Text = cmsPage.MenuName;
				}
				if (this.editCnt.Navigable != null)
				{
					this.editCnt.SetControlBooleanValue(this.editCnt.Navigable, cmsPage.Navigable);
				}
				// The one-argument overload also selects the type in the page-type list.
				this.editCnt.SetPageTypeView(cmsPage.PageType);
				this.editCnt.ExternalUrl.Text = cmsPage.ExternalUrl;
				if (this.editCnt.Title != null)
				{
					this.editCnt.Title.Text = cmsPage.Title;
				}
				if (this.editCnt.Description != null)
				{
					this.editCnt.Description.Text = cmsPage.Description;
				}
				if (this.editCnt.Keywords != null)
				{
					this.editCnt.Keywords.Text = cmsPage.Keywords;
				}
				if (this.editCnt.DenyAnonymous != null)
				{
					bool denyAnon = cmsPage.DenyAnonymous;
					// Only ancestors are checked, starting at the parent, so the page's own flag
					// stays editable. When an ancestor already denies anonymous access, Yes is
					// forced and the list is disabled.
					if (this.IsParentDenyAnonymousSet(cmsPage.Parent))
					{
						denyAnon = true;
						this.editCnt.DenyAnonymous.Enabled = false;
					}
					else
					{
						this.editCnt.DenyAnonymous.Enabled = true;
					}
					this.editCnt.SetControlBooleanValue(this.editCnt.DenyAnonymous, denyAnon);
				}
				if (this.editCnt.Ssl != null)
				{
					this.editCnt.SetControlBooleanValue(this.editCnt.Ssl, cmsPage.RequireSSL);
				}
				if (this.editCnt.DisableViewState != null)
				{
					this.editCnt.DisableViewState.Checked = cmsPage.DisableViewState;
				}
				if (this.editCnt.Caching != null)
				{
					this.editCnt.Caching.SetCacheSettings(this.Manager.Provider.Cache, cmsPage.RequireCaching, cmsPage.CacheSettings);
				}
				if (this.editCnt.Indexing != null)
				{
					// Indexing is shown inverted: a page with DenyIndexing true shows No.
					this.editCnt.SetControlBooleanValue(this.editCnt.Indexing, !cmsPage.DenyIndexing);
				}
				if (this.editCnt.UrlFields != null)
				{
					this.editCnt.UrlFields.Select(cmsPage);
				}

				p = new Telerik.Cms.Security.PagePermission(cmsPage, Telerik.Cms.Security.PageRights.ChangeProperties);
			}
			else
			{
				p = new Telerik.Cms.Security.GlobalPermission(Telerik.Cms.Security.GlobalRights.EditTemplates);
			}

			if (this.editCnt.HeaderTags != null)
			{
				this.editCnt.HeaderTags.DataSource = page.HeaderControls;
				this.editCnt.HeaderTags.DataBind();
			}

			// View 0 is the editable form; view 1 is shown when the permission demand fails.
			if (this.editCnt != null && this.editCnt.PropertiesMultiView != null)
			{
				if (p.CheckDemand())
				{
					this.editCnt.PropertiesMultiView.ActiveViewIndex = 0;
				}
				else
				{
					this.editCnt.PropertiesMultiView.ActiveViewIndex = 1;
				}
			}

			this.SetLanguageLabels();
		}

		#endregion

		#region private methods

		/// <summary>
		/// Returns the page selected in the host editor's site map panel. It returns null when the
		/// host is not a PageEditor, the panel is not found or nothing is selected.
		/// </summary>
		private Telerik.Cms.ICmsPage GetParentCmsPage()
		{
			Telerik.Cms.Web.UI.PageEditor pe = this.parent as Telerik.Cms.Web.UI.PageEditor;
			if (pe != null)
			{
				SiteMapPanel mapPanel = (SiteMapPanel)this.parent.NamingContainer.FindControl(pe.SiteMapPanelId);
				if (mapPanel != null && mapPanel.SelectedPageID != System.Guid.Empty)
				{
					return (ICmsPage)this.Manager.GetPage(mapPanel.SelectedPageID);
				}
			}
			return null;
		}

		/// <summary>
		/// Walks from the given page up through Parent links and returns true as soon as one has
		/// DenyAnonymous set; null input returns false. For example, if C's parent is B, B's parent
		/// is A and only A denies, passing C returns true on the third step.
		/// </summary>
		private bool IsParentDenyAnonymousSet(ICmsPage parentPage)
		{
			if (parentPage != null)
			{
				ICmsPage tempPage = parentPage;
				while (tempPage != null)
				{
					if (tempPage.DenyAnonymous)
					{
						return true;
					}

					tempPage = tempPage.Parent;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Tags each field label with its language scope, but only when all eleven label elements
		/// are present; if any one is missing, nothing changes. With localization persistence off,
		/// every label is hidden. Otherwise menu name, title, description and keywords get the UI
		/// language, such as "(en)" for en-US, and the other seven get the all-languages text with
		/// the allLang class.
		/// </summary>
		private void SetLanguageLabels()
		{
			string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			string mask = "({0})";

			if (this.editCnt != null && 
				this.editCnt.PageNameLabel != null &&
				this.editCnt.MenuLbl != null &&
				this.editCnt.NavigableLabel != null &&
				this.editCnt.PageTypeLabel != null &&
				this.editCnt.TitleLabel != null &&
				this.editCnt.DescriptionLabel != null &&
				this.editCnt.KeywordsLabel != null &&
				this.editCnt.SecurityLabel != null &&
				this.editCnt.PerformanceLabel != null &&
				this.editCnt.PageUrlsLabel != null &&
				this.editCnt.HeadTagsLabel != null
				)
			{
				if (Telerik.Localization.LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.None)
				{
					this.editCnt.PageNameLabel.Visible = false;
					this.editCnt.MenuLbl.Visible = false;
					this.editCnt.NavigableLabel.Visible = false;
					this.editCnt.PageTypeLabel.Visible = false;
					this.editCnt.TitleLabel.Visible = false;
					this.editCnt.DescriptionLabel.Visible = false;
					this.editCnt.KeywordsLabel.Visible = false;
					this.editCnt.SecurityLabel.Visible = false;
					this.editCnt.PerformanceLabel.Visible = false;
					this.editCnt.PageUrlsLabel.Visible = false;
					this.editCnt.HeadTagsLabel.Visible = false;
				}
				else
				{
					this.editCnt.PageNameLabel.InnerHtml = "<br />" + string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.PageNameLabel.Attributes.Add("class", "allLang");
					this.editCnt.MenuLbl.InnerText = string.Format(mask, lang);
					this.editCnt.NavigableLabel.InnerHtml = "<br />" + string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.NavigableLabel.Attributes.Add("class", "allLang");
					this.editCnt.PageTypeLabel.InnerHtml = "<br />" + string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.PageTypeLabel.Attributes.Add("class", "allLang");
					this.editCnt.TitleLabel.InnerHtml = string.Format(mask, lang) + "&nbsp;";
					this.editCnt.DescriptionLabel.InnerHtml = string.Format(mask, lang) + "&nbsp;";
					this.editCnt.KeywordsLabel.InnerHtml = string.Format(mask, lang) + "&nbsp;";
					this.editCnt.SecurityLabel.InnerText = string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.SecurityLabel.Attributes.Add("class", "allLang");
					this.editCnt.PerformanceLabel.InnerText = string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.PerformanceLabel.Attributes.Add("class", "allLang");
					this.editCnt.PageUrlsLabel.InnerText = string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.PageUrlsLabel.Attributes.Add("class", "allLang");
					this.editCnt.HeadTagsLabel.InnerText = string.Format(mask, Telerik.Cms.Resources.Messages.ForAllLanguages);
					this.editCnt.HeadTagsLabel.Attributes.Add("class", "allLang");
				}
			}
		}
		#endregion

		#region overrides

		/// <summary>
		/// Both render overrides are empty, so no wrapping element is written around the child
		/// controls.
		/// </summary>
		public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer)
		{
		}

		public override void RenderEndTag(System.Web.UI.HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Registering for control state makes the page call SaveControlState and LoadControlState,
		/// which keep the mode and page ID even when view state is disabled.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (this.Page != null)
				this.Page.RegisterRequiresControlState(this);
		}

		protected override object SaveControlState()
		{
			// LoadControlState reads the mode at index 0 and the ID at index 1, so the order must
			// match.
			return new object[] { viewMode, pageId };
		}

		/// <summary>
		/// Assigns the field directly and bypasses the Mode setter, so ChildControlsCreated is not
		/// reset. CreateChildControls then builds the template for the restored mode, letting its
		/// Command handler process the postback.
		/// </summary>
		protected override void LoadControlState(object savedState)
		{
			object[] state = (object[])savedState;
			viewMode = (ViewMode)state[0];
			pageId = (Guid)state[1];
		}

		protected override void OnLoad(EventArgs e)
		{
			// Clears any earlier message when the container already exists; later steps in the
			// request may set a new one.
			base.OnLoad(e);
			if (this.editCnt != null)
				this.editCnt.ShowMessage(string.Empty, MessageMode.Info);
		}

		/// <summary>
		/// Rebuilds the whole child tree for the current mode. The matching template, with an empty
		/// class as the type argument, is instantiated into a fresh container. The container is
		/// added to Controls before LoadOptionalProperties wires the page-type handler, and its
		/// Command event is routed to editCnt_Command.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();

			if (Mode == ViewMode.None)
				return;

			editCnt = new EditPageContainer(this);
			ITemplate templateToLoad = null;
			if (Mode == ViewMode.Insert)
			{
				templateToLoad = Telerik.Framework.Web.ControlUtils.GetTemplate<DefaultInsertTemplate>(this.InsertTemplatePath);
			}
			else if	(Mode == ViewMode.AddLanguage)
			{
				templateToLoad = Telerik.Framework.Web.ControlUtils.GetTemplate<DefaultAddLanguageTemplate>(this.AddLanguageTemplatePath);
			}
			else
			{
				templateToLoad = Telerik.Framework.Web.ControlUtils.GetTemplate<DefaultEditTemplate>(this.EditTemplatePath);
			}
			templateToLoad.InstantiateIn(this.editCnt);
			if (this.editCnt.FaqSection != null)
			{
				// The help section is shown unless the global personalization value showFaq is
				// false; true is the default.
				this.editCnt.FaqSection.Visible = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>(
					"showFaq", true);
			}

			Controls.Add(this.editCnt);
			this.editCnt.LoadOptionalProperties();
			

			this.editCnt.Command += new CommandEventHandler(editCnt_Command);
		}

		/// <summary>
		/// Handles only the Submit command. It strips the page extension from the name, then
		/// creates the page in insert mode or takes the editor's source page otherwise. It checks
		/// permissions and name rules, copies the fields that apply to the mode and page type,
		/// saves, and then redirects or raises Updated. A failed name, URL or save check shows a
		/// message and returns.
		/// </summary>
		private void editCnt_Command(object sender, CommandEventArgs e)
		{
			if (e.CommandName == "Submit")
			{
				Guid parentId = Guid.Empty;
				IPage page;
				string name = editCnt.PageName.Text;

				int lastIndx;
				// Removes the last occurrence of the extension unless it is at the start. With
				// extension ".aspx", "about.aspx" becomes "about", while ".aspx" alone stays
				// unchanged because the index is 0.
				if (!String.IsNullOrEmpty(Telerik.Cms.Web.UrlHelper.PageExtension))
				{
					lastIndx = name.LastIndexOf(Telerik.Cms.Web.UrlHelper.PageExtension);
					if (lastIndx > 0)
						name = name.Substring(0, lastIndx);
				}

				// Rights to demand before saving. The value stays 0 in insert mode and for
				// templates, and a 0 skips the demand below.
				int updatePerm = 0;

				ICmsPage cmsPage = null;
				bool isInsert = false;

				// The new page goes under the site map selection, or under the root when nothing
				// is selected.
				if (this.Mode == ViewMode.Insert)
				{
					isInsert = true;
					SiteMapPanel panel = (SiteMapPanel)this.parent.NamingContainer.FindControl(((Telerik.Cms.Web.UI.PageEditor)parent).SiteMapPanelId);

					parentId = panel.SelectedPageID;

					int count = 0;
					if (parentId != Guid.Empty)
					{
						ICmsPage parentPage = (ICmsPage)this.Manager.GetPage(parentId);
						count = parentPage.Pages.Count;
					}
					else
					{
						IRootPage rootPage = this.Manager.GetRootPage();
						count = rootPage.Pages.Count;
					}

					cmsPage = this.Manager.CreatePage(name, parentId);
					// The ordinal equals the number of siblings counted before creation, which
					// places the page last. A parent with three children gives the new page
					// ordinal 3.
					cmsPage.Ordinal = count;

					page = cmsPage;
				}
				else
				{
					page = parent.GetSourcePage();
					cmsPage = this.parent.GetSourcePage() as ICmsPage;

					if (page is Telerik.Cms.ICmsPage)
					{
						cmsPage = (Telerik.Cms.ICmsPage)page;
						parentId = cmsPage.ParentID;

						// Adding a language also needs Modify on top of ChangeProperties; the two
						// are combined as bit flags.
						if (this.Mode == ViewMode.AddLanguage)
							updatePerm |= Telerik.Security.Permissions.CrudRights.Modify;

						updatePerm |= Telerik.Cms.Security.PageRights.ChangeProperties;
					}

					// For an IPage that is not a CMS page, cmsPage stays null, so only the name
					// and header tags are updated further down.
					page.Name = name;
				}

				if (cmsPage != null)
				{
					if (updatePerm > 0)
					{
						Telerik.Cms.Security.PagePermission p = new Telerik.Cms.Security.PagePermission(cmsPage, updatePerm);
						p.Demand();
					}

					// The constraint receives the parent, the new name and the page's own ID. When
					// Eval returns false, its message is shown and nothing is saved.
					Telerik.Utilities.IConstraint sibling = new Telerik.Cms.PageNameConstraint(parentId, cmsPage.Name, cmsPage.ID);
					if (sibling.Eval() == false)
					{
						editCnt.SetMessage(sibling.Message, true);
						return;
					}

					if (editCnt.MenuLabel != null)
						cmsPage.MenuName = editCnt.MenuLabel.Text;

					// In this mode only the menu name and, for content pages, the title,
					// description and keywords are written.
					if (this.Mode == ViewMode.AddLanguage)
					{
						if (cmsPage.PageType == CmsPageType.ContentPage)
						{
							if (editCnt.Title != null)
								cmsPage.Title = editCnt.Title.Text;
							if (editCnt.Description != null)
								cmsPage.Description = editCnt.Description.Text;
							if (editCnt.Keywords != null)
								cmsPage.Keywords = editCnt.Keywords.Text;
						}

						// these properties are used in all the languages 
						//just do not provide a way to change them in the Addlanguage mode
					}
					else
					{
						// A missing or disabled Navigable list falls back to the configured
						// default instead of keeping the page's current value.
						if (editCnt.Navigable != null && editCnt.Navigable.Enabled) cmsPage.Navigable = editCnt.GetControlBooleanValue(editCnt.Navigable);
						else cmsPage.Navigable = Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.Navigable;

						if (editCnt.SupportsPageTypes)
							cmsPage.PageType = editCnt.GetSelectedCmsPageType();

						// When DenyAnonymous is disabled because an ancestor denies anonymous
						// access, the page's stored value is left as it is.
						if (editCnt.DenyAnonymous != null && editCnt.DenyAnonymous.Enabled)
							cmsPage.DenyAnonymous = editCnt.GetControlBooleanValue(editCnt.DenyAnonymous);

						if (editCnt.Ssl != null)
							cmsPage.RequireSSL = editCnt.GetControlBooleanValue(editCnt.Ssl);
						else
							cmsPage.RequireSSL = Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.RequireSSL;

						// The type just assigned decides which fields apply. External pages take
						// the URL and indexing. Content pages take text, caching, view state,
						// indexing and header tags. Group pages are always set to deny indexing.
						if (cmsPage.PageType == CmsPageType.ExternalUrl)
						{
							cmsPage.ExternalUrl = editCnt.ExternalUrl.Text;
							if (editCnt.Indexing != null)
								cmsPage.DenyIndexing = !editCnt.GetControlBooleanValue(editCnt.Indexing);
						}
						else
						{
							if (cmsPage.PageType == CmsPageType.ContentPage)
							{
								if (editCnt.Title != null)
									cmsPage.Title = editCnt.Title.Text;
								if (editCnt.Description != null)
									cmsPage.Description = editCnt.Description.Text;
								if (editCnt.Keywords != null)
									cmsPage.Keywords = editCnt.Keywords.Text;

								if (editCnt.Caching != null) {
									Telerik.Caching.ICacheSettings cacheSettings;
									// GetRequireCaching reports whether caching is on and hands
									// back the settings to store. When it is off, the page's
									// existing settings object is not replaced.
									if (editCnt.Caching.GetRequireCaching(out cacheSettings)) {
										cmsPage.RequireCaching = true;
										cmsPage.CacheSettings = cacheSettings;
									}
									else {
										cmsPage.RequireCaching = false;
									}
								} else {
									// Without a caching control, caching follows the configured
									// default, and it is turned on only if a cache manager exists
									// to create fresh settings.
									Telerik.Caching.CachingManager cacheManager = this.Manager.Provider.Cache;
									if (cacheManager != null && Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.RequireCaching)
									{
										cmsPage.RequireCaching = true;
										cmsPage.CacheSettings = cacheManager.CreateCacheSettings();
									}
									else
									{
										cmsPage.RequireCaching = false;
									}
								}

								if (editCnt.DisableViewState != null)
									cmsPage.DisableViewState = editCnt.DisableViewState.Checked;
								else
									cmsPage.DisableViewState = Telerik.Cms.Configuration.ConfigHelper.Handler.Pages.DefaultProperties.DisableViewState;

								if (editCnt.Indexing != null)
									cmsPage.DenyIndexing = !editCnt.GetControlBooleanValue(editCnt.Indexing);

								if (editCnt.HeaderTags != null)
									editCnt.HeaderTags.Update(page);
							}
							else
							{
								cmsPage.DenyIndexing = true;
							}

							// URL fields are saved for group and content pages. A false result
							// shows the non-unique-URL message, and the method returns before
							// SavePage.
							if (editCnt.UrlFields != null)
							{
								bool success = editCnt.UrlFields.Update(cmsPage);
								if (!success)
								{
									this.editCnt.ShowMessage(Telerik.Cms.Resources.Messages.NotUniqueURLs, MessageMode.Error);
									return;
								}
							}
						}
					}
				} // cmsPage != null
				else
				{
					//check template name
					Telerik.Utilities.IConstraint templateName = new Telerik.Cms.TemplateNameConstraint(page.Name, this.Manager, page.ID);
					// The template-name constraint receives the name, the manager and the
					// template's ID. A failed Eval shows its message and stops before saving.
					if (templateName.Eval() == false)
					{
						editCnt.SetMessage(templateName.Message, true);
						return;
					}


					if (editCnt.HeaderTags != null)
						editCnt.HeaderTags.Update(page);
				}

				try
				{					
					// An ArgumentException from saving is reported as a duplicate template name
					// and ends the handler.
					this.Manager.SavePage(page);
				}
				catch (ArgumentException)
				{
					// this one is only for templates
					if (this.editCnt != null)
						this.editCnt.ShowMessage(Telerik.Cms.Resources.Messages.templateNameExists_Message, MessageMode.Error);
					return;
				}

				// After an insert or a new language version, content pages open at their default
				// URL in edit mode, and other types go to the admin page list with the page
				// selected. Response.Redirect ends the response, so OnUpdated and the saved
				// message are not reached on these paths.
				if (cmsPage != null && (isInsert || Mode == ViewMode.AddLanguage))
				{
					string redirect;
					if (cmsPage.PageType == CmsPageType.ContentPage)
					{
						redirect = cmsPage.DefaultUrl.Url + "?" + "cmspagemode" + "=edit";
					}
					else
					{
						redirect = Telerik.Cms.Web.UrlHelper.LowerAdminPath + "pages.aspx?select=" + cmsPage.ID.ToString();
					}
					this.Page.Response.Redirect(Telerik.Cms.Web.UrlHelper.ResolveUrl(redirect));
				}
				else if (cmsPage != null && cmsPage.PageType == CmsPageType.ContentPage)
				{
					// An edited content page that is still new or has no template is also sent to
					// its edit view.
					if (cmsPage.Status == PageStatus.New || cmsPage.Template == null)
					{
						string redirect = cmsPage.DefaultUrl.Url + "?" + "cmspagemode" + "=edit";
						this.Page.Response.Redirect(Telerik.Cms.Web.UrlHelper.ResolveUrl(redirect));
					}
				}

				// Reached only when no redirect took place.
				OnUpdated(EventArgs.Empty);

				if (this.editCnt != null)
					this.editCnt.ShowMessage(Telerik.Cms.Resources.Messages.PropertiesSaved, MessageMode.Info);
			}
		}

		#endregion

		#region events
		

		/// <summary>
		/// Backing delegate for Updated. Its accessors are synchronized, which locks on this
		/// instance while handlers are added or removed.
		/// </summary>
		EventHandler<EventArgs> ar;

		/// <summary>
		/// Event occurs when the controls values are changed in the database in the BLL
		/// </summary>
		public event EventHandler<EventArgs> Updated
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ar += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ar -= value;
			}
		}

		/// <summary>
		/// Invokes the handlers with this control as sender; does nothing when none are attached.
		/// </summary>
		protected void OnUpdated(EventArgs e)
		{
			if (ar != null)
				ar(this, e);
		}
		#endregion
	}
}
