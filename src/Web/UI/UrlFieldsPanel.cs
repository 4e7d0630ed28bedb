/*
 * Wraps the URL list editor in a templated container inside an UpdatePanel, so its commands
 * refresh only that region. The container finds the UrlFields list and the optional controls in
 * the template by ID or type. Commands from the container either add a URL row or change the
 * default. Select loads a page into the list and Update writes the list back, and both create
 * child controls first.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:UrlFieldsPanel runat=server></{0}:UrlFieldsPanel>")]
    public class UrlFieldsPanel : CompositeControl
    {
        private ITemplate itemTemplate;
        private UrlFieldsPanel.UrlsContainer container;

        /// <summary>
        /// Looks up the template's controls lazily and caches them; Urls is required, while the
        /// others may be missing.
        /// </summary>
        public class UrlsContainer : GenericContainer<UrlFieldsPanel>
        {
            private UrlFields urls;
            private ITextControl generatedUrlText;
            private IButtonControl setDefaultButton;
            private ITextControl defaultLabel;

            public UrlsContainer(UrlFieldsPanel owner) : base(owner)
            {
            }

            public ITextControl GeneratedUrlText
            {
                get
                {
                    // Searched by type and ID; when the template lacks it, this stays null and the
                    // search repeats on the next read.
                    if (this.generatedUrlText == null)
                        this.generatedUrlText = (ITextControl)this.FindControl(typeof(ITextControl), "GeneratedUrlText", false);
                    return this.generatedUrlText;
                }
            }

            public UrlFields Urls
            {
                get
                {
                    if (this.urls == null)
                        this.urls = this.FindRequiredControl<UrlFields>();
                    return this.urls;
                }
            }

            public bool ChangeDefaultSupported
            {
                get
                {
                    // Both controls are looked up again on every read and stored; DefaultLabel and
                    // SetDefaultButton are only filled once this property has been read.
                    this.setDefaultButton = this.FindControl("SetDefault") as IButtonControl;
                    this.defaultLabel = this.FindControl("DefaultLabel") as ITextControl;
                    return this.setDefaultButton != null && this.defaultLabel != null;
                }
            }

            public ITextControl DefaultLabel
            {
                get { return this.defaultLabel; }
            }

            public IButtonControl SetDefaultButton
            {
                get { return this.setDefaultButton; }
            }
        }


        public void Select(ICmsPage page)
        {
            this.EnsureChildControls();
            this.container.Urls.Populate(page);
            // The generated URL text box is optional in the template.
            if (container.GeneratedUrlText != null)
                this.container.GeneratedUrlText.Text = page.StaticUrl;
            // Must come after Populate, which sets the default index that the button and label
            // reflect.
            this.RefreshDefaultStatus();
        }

        #region IContainer overrides
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
        #endregion

        #region Embedded templates
        
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue((string)null)]
        [TemplateContainer(typeof(UrlFieldsPanel))]
        [Browsable(false)]
        public virtual ITemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set { this.itemTemplate = value; }
        }

        private class DefaultItemTemplate : ITemplate
        {
            void ITemplate.InstantiateIn(Control container)
            {
            }

            #region private string GetFullAppPath()
            private string GetFullAppPath()
            {
                int port = System.Web.HttpContext.Current.Request.Url.Port;
                string appPath = "http://" + System.Web.HttpContext.Current.Request.Url.Host + 
                                (port != 80 ? port.ToString() : string.Empty) + 
                                System.Web.HttpContext.Current.Request.ApplicationPath;
                if (!appPath.EndsWith("/"))
                    appPath += "/";
                return appPath;
            }
            #endregion
        }

        #endregion

        #region CreateChildControls()
        protected override void CreateChildControls()
        {
            // Clearing first lets a repeated call rebuild everything from scratch with a new
            // container.
            this.Controls.Clear();

            this.container = new UrlFieldsPanel.UrlsContainer(this);
            // An empty template is used when none was set.
            if (this.itemTemplate == null)
                this.itemTemplate = new UrlFieldsPanel.DefaultItemTemplate();
            this.itemTemplate.InstantiateIn(this.container);
            // Placing the container in an UpdatePanel lets its postbacks refresh this region
            // alone.
            UpdatePanel updatePanel = new UpdatePanel();
            updatePanel.ContentTemplateContainer.Controls.Add(this.container);
            this.Controls.Add(updatePanel);

            // The container's Command event delivers the template's AddUrl and SetDefaultUrl
            // commands.
            this.container.Command += new CommandEventHandler(container_Command);
        }
        #endregion

        private void container_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "AddUrl":
                    this.container.Urls.AddNewUrl();
                    break;
                case "SetDefaultUrl":
                    short defaultIndex = -1;
                    // A null argument clears the default; any other argument must parse as a
                    // short, or short.Parse throws. The button set up by RefreshDefaultStatus
                    // sends "-1".
                    if (e.CommandArgument != null)
                    {
                        defaultIndex = short.Parse((string)e.CommandArgument);
                    }

                    // The setter rebinds the list only when the index actually changes.
                    this.container.Urls.DefaultUrlIndex = defaultIndex;
                    RefreshDefaultStatus();
                    break;
            }
        }

        #region Public Methods
        public bool Update(ICmsPage page)
        {
            this.EnsureChildControls();
            return this.container.Urls.Update(page);
        }
        #endregion

        /// <summary>
        /// Shows the default label when no default is set; otherwise shows the button, set up to
        /// send SetDefaultUrl with "-1", which clears the default. Does nothing unless the template
        /// has both SetDefault and DefaultLabel.
        /// </summary>
        private void RefreshDefaultStatus()
        {
            // Reading this property is what fills the SetDefaultButton and DefaultLabel used
            // below.
            if (this.container.ChangeDefaultSupported)
            {
                if (this.container.Urls.DefaultUrlIndex < 0)
                {
                    ((Control)this.container.SetDefaultButton).Visible = false;
                    ((Control)this.container.DefaultLabel).Visible = true;
                }
                else
                {
                    ((Control)this.container.SetDefaultButton).Visible = true;
                    ((Control)this.container.DefaultLabel).Visible = false;
                    this.container.SetDefaultButton.CommandName = "SetDefaultUrl";
                    this.container.SetDefaultButton.CommandArgument = "-1";
                }
            }
        }
    }
}
