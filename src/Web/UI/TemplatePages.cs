#region Using declarations

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Security.Principal;

using Telerik.Security;

using Telerik.Cms;

#endregion

namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Lists the pages that use a page template
	/// </summary>
	public class TemplatePages : CompositeDataBoundControl, IDataItemContainer, INamingContainer
	{
        #region Nested classes

        /// <summary>
        /// This class is used to pass some information to the Pages Control when being bound
        /// </summary>
        public class TemplatePagesInfo
        {
            private int pagesCount;

            public TemplatePagesInfo(int count)
            {
                this.pagesCount = count;
            }

            /// <summary>
            /// Gets the number of pages
            /// </summary>
            public int PagesCount
            {
                get { return pagesCount; }
            }
        }

        /// <summary>
        /// Item container
        /// </summary>
        public class ItemContainer : GenericContainer<TemplatePages>
        {
            private Repeater list;

            public ItemContainer(TemplatePages owner)
                : base(owner)
            {
            }

            /// <summary>
            /// List
            /// </summary>
            public Repeater List
            {
                get
                {
                    if (this.list == null)
                        this.list = FindOptionalControl<Repeater>("pagesRepeater");

                    return this.list;
                }
            }
        }

        #endregion Nested classes

        #region Private Fields

        private ItemContainer itemContainer;
        private ITemplate itemTemplate;
        private ITemplate alternativeTemplate;
        private TemplatePagesInfo pagesInfo;
        private int templateIndex;
        private int pagesCount;

        #endregion Private Fields

        #region Properties

        public string ItemTemplatePath
        {
            get
            {
                string path = ViewState["ItemTemplatePath"] as string;
                if (!string.IsNullOrEmpty(path))
                    return path;

                return "~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplatePages.ascx";
            }
            set
            {
                ViewState["ItemTemplatePath"] = value;
            }
        }

        [DefaultValue((string)null)]
        [TemplateContainer(typeof(TemplatePages))]
		[Browsable( false )]
		[PersistenceMode( PersistenceMode.InnerProperty )]
		public virtual ITemplate ItemTemplate
		{ 
			get
			{
				return this.itemTemplate;
			}
			set
			{
				this.itemTemplate = value;
			}
		}

        [TemplateContainer(typeof(TemplatePages))]
		[DefaultValue((string)null)]
		[Browsable( false )]
		[PersistenceMode( PersistenceMode.InnerProperty )]
		public virtual ITemplate AlternativeTemplate
		{ 
			get
			{
				return this.alternativeTemplate;
			}
			set
			{
				this.alternativeTemplate = value;
			}
		}


        /// <summary>
        /// Gets number of pages
        /// </summary>
        public int PagesCount
        {
            get { return this.pagesCount; }
        }

        /// <summary>
        /// Gets or sets the template index
        /// </summary>
        public int TemplateIndex
        {
            get { return this.templateIndex; }
            set { this.templateIndex = value; }
        }

        #endregion Properties

        #region IDataItemContainer Members

        public object DataItem
        {
            get { return this; }
        }

        public int DataItemIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the index of the display.
        /// </summary>
        /// <value>The index of the display.</value>
        public int DisplayIndex
        {
            get { return 0; }
        }



        #endregion

		#region Overrides

        /// <summary>
        /// Gets the HTML tag key.
        /// </summary>
        /// <value>The HTML tag key.</value>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="dataBinding">if set to <c>true</c> [data binding].</param>
        /// <returns></returns>
		protected override int CreateChildControls( IEnumerable dataSource, bool dataBinding )
		{
            // Each data binding rebuilds the container from scratch, so the info object from an
            // earlier bind is dropped first.
            this.pagesInfo = null;
            int itemsCount = 0; // how many items were retrieved from the data source?
            
            // only create and bind the item template if we find a data item
            if (dataSource != null)
            {

                // Only the first element is probed to decide whether the list template or the
                // alternative template is shown. The control itself is the single data item, so it
                // reports at most one item.
                IEnumerator _enumerator = dataSource.GetEnumerator();
                if (_enumerator.MoveNext())
                {
                    // get the count of the items in the datasource
                    if (dataSource is IList)
                        this.pagesCount = ((IList)dataSource).Count;

                    itemsCount = 1;
                }
            }

            // create the item container control
            this.itemContainer = new ItemContainer(this);
			// The container is added even when empty, which keeps the control tree the same shape
			// between binding and postback; it is added before binding, so the bound values are
			// kept in view state.
			this.Controls.Add( itemContainer );

			if (itemsCount > 0)
			{
                //if no itemTemplate is specified directly, attempt to get it from the tempPath	
                if (this.itemTemplate == null && this.Page != null)
                {
                    string path = this.ItemTemplatePath;
                    // If the file is missing, itemTemplate stays null and the InstantiateIn call
                    // below throws. So either ItemTemplate must be set or the .ascx must exist
                    // whenever pages are present.
                    if (!string.IsNullOrEmpty(path) && File.Exists(Page.MapPath(path)))
                    {
                        this.itemTemplate = this.Page.LoadTemplate(path);
                    }
                }
				itemTemplate.InstantiateIn( this.itemContainer );
                
                // List is looked up as an optional control. The template must still contain a
                // Repeater with ID "pagesRepeater", otherwise the handler wiring below fails on
                // null.
                Repeater repeater = this.itemContainer.List;
                repeater.ItemCreated += new RepeaterItemEventHandler(repeater_ItemCreated);
                repeater.ItemDataBound += new RepeaterItemEventHandler(repeater_ItemDataBound);

				// On postback without binding, the repeater restores its items from its own view
				// state, so it only receives the data source when binding.
				if( dataBinding == true )
				{
                    repeater.DataSource = dataSource;
                    repeater.DataBind();
				}
			}
            else if (this.alternativeTemplate != null)
            {
                this.alternativeTemplate.InstantiateIn(this.itemContainer);
            }

			// The count is 0 or 1 and records whether the item template was used; it is not the
			// number of pages.
			return itemsCount;
		}

        /// <summary>
        /// Handles the ItemDataBound
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A <see cref="RepeaterItemEventArgs" /> that contains event data</param>
        private void repeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // The header's DataItem is set to this control in repeater_ItemCreated, which is why
            // the cast to TemplatePages works here.
            if (e.Item.ItemType == ListItemType.Header)
            {
                
                // Both "pagesCount" and "pagesCount2" must exist in the header template. A missing
                // one gives a null label and the assignment throws.
                HtmlGenericControl label = e.Item.FindControl("pagesCount") as HtmlGenericControl;
                int pages = ((TemplatePages)e.Item.DataItem).PagesCount;
                label.InnerText = pages.ToString() + " ";

                // Only exactly 1 takes the singular message. For example, 0 shows "0 " with the
                // plural text and 1 shows "1 " with the singular text.
                label.InnerText += pages == 1 ? global::Telerik.Cms.Resources.Messages.PageUses : global::Telerik.Cms.Resources.Messages.PagesUse;
                label = e.Item.FindControl("pagesCount2") as HtmlGenericControl;
                label.InnerText = pages.ToString() + " ";
                label.InnerText += pages == 1 ? global::Telerik.Cms.Resources.Messages.PageUses : global::Telerik.Cms.Resources.Messages.PagesUse;

            }
            else if (e.Item.ItemType == ListItemType.Item ||
                e.Item.ItemType == ListItemType.AlternatingItem)
            {
                HyperLink link = e.Item.FindControl("pageLink") as HyperLink;

                if (link != null)
                {
					// Item data items must implement IPage, and IPageContent on the QueryString
					// branch below.
					string path = "~/sitefinity/admin/pages.aspx?select=" + ((IPage)e.Item.DataItem).ID;

					if(Telerik.Localization.LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.QueryString)
					{
						System.Globalization.CultureInfo cultureInfo = LocalizationHelper.GetPageCulture((IPageContent)e.Item.DataItem);
						string culture = cultureInfo.TwoLetterISOLanguageName;
						// In QueryString mode the culture goes into the path prefix,
						// so "en" gives "~/en/sitefinity/admin/pages.aspx?select=<id>".
						path = "~/" + culture + "/sitefinity/admin/pages.aspx?select=";
						path += ((IPage)e.Item.DataItem).ID;
						culture = "(" + culture + ")";
						// The culture tag is put in front of whatever text the template already
						// gave the link, for example "(en)Home".
						link.Text = culture + link.Text;
					}

					link.NavigateUrl = path;
                }
            }
        }

        /// <summary>
        /// Handles the ItemCreated
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A <see cref="RepeaterItemEventArgs" /> that contains event data</param>
        private void repeater_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header || e.Item.ItemType == ListItemType.Footer)
            {
                // Header and footer rows get no data item from the repeater by default, so the
                // owning control is attached here for the ItemDataBound handler to read
                // PagesCount.
                e.Item.DataItem = this;
            }
        }

        /// <summary>
        /// Registers the page templates script.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // base.OnPreRender is called first. The script is registered on every request under
            // one key, so several instances on a page include it only once.
            base.OnPreRender(e);
            this.Page.ClientScript.RegisterClientScriptInclude("pageTemplatesJs", this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/pageTemplates.js"));
        }
        #endregion
    }
}
