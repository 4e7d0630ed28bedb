/*
 * Shows which languages a page already has content in and, when the user may create content, which
 * languages can still be added, as two client-driven language lists. Select fills the lists from
 * the configured cultures and the page's language versions. OnPreRender then emits one
 * LanguageBar.Create startup call per visible list. A postback from those scripts returns through
 * RaisePostBackEvent, which raises LanguageSelected with the culture and a command name.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

using Telerik.Localization;
using Telerik.Localization.WebControls;
using Telerik.Cms.Security;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:PageLanguagesBar runat=server></{0}:PageLanguagesBar>")]
    [DefaultProperty("Text")]
    public class PageLanguagesBar : CompositeControl, IPostBackEventHandler
    {
        /// <summary>
        /// One shared key under which LanguageSelected handlers are stored in the control's Events
        /// list.
        /// </summary>
        private static object LanguageSelectedKey = new object();

        private ITemplate template;
        private Container container;

        [Category("Action")]
        public event EventHandler<LanguageSelectedEventArgs> LanguageSelected
        {
            add { base.Events.AddHandler(PageLanguagesBar.LanguageSelectedKey, value); }
            remove { base.Events.RemoveHandler(PageLanguagesBar.LanguageSelectedKey, value); }
        }

        #region LayoutTemplate handling

        /// <summary>
        /// Item layouts for the lists. Each puts its display control under the ID listItem: a
        /// hyperlink for ordinary entries, and a label with class selected for the current one.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HyperLink link = new HyperLink();
                link.ID = "listItem";
                container.Controls.Add(link);
            }

            #endregion
        }

        private class DefaultSelectedItemTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                Label link = new Label();
                link.ID = "listItem";
                link.CssClass = "selected";
                container.Controls.Add(link);
            }

            #endregion
        }

        /// <summary>
        /// Fallback layout used when LayoutTemplate is not set. A replacement must contain
        /// ListControls with the IDs availableLangList and newLangList, since both lookups are
        /// required; AddLabel is optional.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl label = new HtmlGenericControl("span");
                label.InnerHtml = Messages.Pages_AvailableLanguages;
                container.Controls.Add(label);
                LanguageList langsList = new LanguageList();
                langsList.ID = "availableLangList";
                langsList.CssClass = "SelectLangList";
                container.Controls.Add(langsList);
                label = new HtmlGenericControl("span");
                label.ID = "AddLabel";
                label.Attributes.Add("class", "addmsg");
                label.InnerHtml = Messages.Add + ":";
                container.Controls.Add(label);
                langsList = new LanguageList();
                langsList.ID = "newLangList";
                langsList.CssClass = "AddLangList";
                container.Controls.Add(langsList);
            }

            #endregion
        }

        private class Container : GenericContainer<PageLanguagesBar>
        {
            public Container(PageLanguagesBar owner) : base(owner) { }

            private ListControl availableLangList;
            public ListControl AvailableLangList
            {
                get
                {
                    if (availableLangList == null)
                    {
                        availableLangList = this.FindRequiredControl<ListControl>("availableLangList");
                    }
                    return availableLangList;
                }
            }

            private ListControl newLangList;
            public ListControl NewLangList
            {
                get
                {
                    if (newLangList == null)
                    {
                        this.newLangList = this.FindRequiredControl<ListControl>("newLangList");
                    }
                    return newLangList;
                }
            }

            public void DisableAddingNewLanguages()
            {
                NewLangList.Visible = false;
                Control addLabel = this.FindOptionalControl<Control>("AddLabel");
                if (addLabel != null)
                {
                    addLabel.Visible = false;
                }
            }
        }

        #endregion

        public void Select(ICmsPage cmsPage)
        {
            EnsureChildControls();

            // Both lists are emptied first, so a repeated Select reflects only the page it is
            // given.
            container.AvailableLangList.Items.Clear();
            container.NewLangList.Items.Clear();
            bool createPermitted = true;
            // Adding a language needs both the Create right and ChangeProperties on the page; if
            // the check fails, the add list is hidden and receives no items.
            PagePermission permission = new PagePermission(cmsPage, Telerik.Security.Permissions.CrudRights.Create | PageRights.ChangeProperties);
            if (!permission.CheckDemand())
            {
                container.DisableAddingNewLanguages();
                createPermitted = false;
            }


            int count = 0;
            foreach (CultureInfo culture in LocalizationManager.Cultures.Values)
            {
                ListItem item = new ListItem(culture.NativeName, LocalizationManager.GetMappingKey(culture.Name));
                // Content for the default culture is looked up under the invariant culture's LCID,
                // while every other culture uses its own LCID.
                int lcid = LocalizationManager.DefaultCulture.Equals(culture) ? CultureInfo.InvariantCulture.LCID : culture.LCID;
                IPageContent content;
                if (cmsPage.LanguageVersions.TryGetValue(lcid, out content))
                {
                    container.AvailableLangList.Items.Add(item);
                    // count tracks positions in the available list only, so SelectedIndex stays
                    // correct when cultures also go to the add list. Example: with cultures en
                    // (default), de and fr, page content under the invariant LCID and fr, and UI
                    // culture fr, the available list holds en and fr with index 1 selected, and de
                    // goes to the add list.
                    if (culture.Equals(CultureInfo.CurrentUICulture))
                    {
                        container.AvailableLangList.SelectedIndex = count;
                    }
                    count++;
                }
                else if (createPermitted)
                {
                    container.NewLangList.Items.Add(item);
                }
            }
        }

        #region Overrides

        /// <summary>
        /// Custom layout; when it is null, CreateChildControls falls back to DefaultTemplate.
        /// </summary>
        [Browsable(false)]
        [PersistenceModeAttribute(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(PageLanguagesBar), BindingDirection.TwoWay)]
        [DefaultValue((string)null)]
        public virtual System.Web.UI.ITemplate LayoutTemplate
        {
            get
            {
                return this.template;
            }
            set
            {
                this.template = value;
            }
        }

        public override void RenderBeginTag(HtmlTextWriter writer) { }
        public override void RenderEndTag(HtmlTextWriter writer) { }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.Page != null)
            {
                this.Page.ClientScript.RegisterClientScriptResource(typeof(LanguageBar), "Telerik.Localization.Resources.LanguageBar.js");
                string selLanguage = string.Empty;
                // The current culture is read from the request Items under cmscurrcult. It is sent
                // to the script only when AutoSetClientLanguage is on or the culture differs from
                // the default; otherwise an empty string is sent.
                CultureInfo cult = (CultureInfo)Context.Items["cmscurrcult"];
				
				if (cult != null)
				{
					if (LocalizationManager.AutoSetClientLanguage || !cult.Equals(LocalizationManager.DefaultCulture))
					{
						selLanguage = cult.Name;
					}
				}

                string appPath = this.Page.Request.ApplicationPath;
                // A trailing slash is added, so "/site" becomes "/site/" while "/" stays as it is.
                if (!appPath.EndsWith("/"))
                    appPath += "/";
                // With AutoSetClientLanguage on, the literal "none" is sent in place of the
                // default culture's name.
                string defaultCult = LocalizationManager.AutoSetClientLanguage ? "none" : LocalizationManager.DefaultCulture.Name;

                // The seven placeholders are the form id, list id, application path, selected
                // language, postback call, default culture and persistence mode. The postback
                // arguments "select:cult" and "add:cult" tell the two lists apart in
                // RaisePostBackEvent.
                string registerOnerror = "LanguageBar.Create(\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\");\r\n";
                string onerror = string.Format(registerOnerror, this.Page.Form.ClientID, container.AvailableLangList.ClientID, appPath, selLanguage, this.Page.ClientScript.GetPostBackEventReference(this, "select:cult"), defaultCult, LocalizationManager.PersistenceMode.ToString());
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "langBar1", onerror, true);

                // The add list's script is emitted only while that list is visible, so it is
                // skipped after Select hides the list.
                if (container.NewLangList.Visible)
                {
                    string onerror2 = string.Format(registerOnerror, this.Page.Form.ClientID, container.NewLangList.ClientID, appPath, selLanguage, this.Page.ClientScript.GetPostBackEventReference(this, "add:cult"), defaultCult, LocalizationManager.PersistenceMode.ToString());
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "langBar2", onerror2, true);
                }
            }
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.container = new Container(this);
            if (this.template == null)
            {
                this.template = new DefaultTemplate();
            }
            this.template.InstantiateIn(this.container);

            // Item templates are applied only when a list is a LanguageList. In the available list
            // the current language uses the label template; in the add list every state uses the
            // link template.
            LanguageList langListControl = this.container.AvailableLangList as LanguageList;
            if (langListControl != null)
            {
                langListControl.ItemTemplate = new DefaultItemTemplate();
                langListControl.SelectedItemTemplate = new DefaultItemTemplate();
                langListControl.CurrentItemTemplate = new DefaultSelectedItemTemplate();
            }

            langListControl = this.container.NewLangList as LanguageList;
            if (langListControl != null)
            {
                langListControl.ItemTemplate = new DefaultItemTemplate();
                langListControl.SelectedItemTemplate = new DefaultItemTemplate();
                langListControl.CurrentItemTemplate = new DefaultItemTemplate();
            }

            this.Controls.Add(this.container);
        }

        #endregion

        #region IPostBackEventHandler Members

        public void RaisePostBackEvent(string eventArgument)
        {
            if (!string.IsNullOrEmpty(eventArgument))
            {
                // The argument must split on ':' into exactly two parts, the command and then the
                // culture name. Any other shape, or a name TryGetCulture cannot resolve, is
                // dropped without raising the event; "add:de" gives command "add" and the culture
                // for "de" if LocalizationManager resolves it.
                string[] callbackArguments = eventArgument.Split(':');
                if (callbackArguments.Length == 2)
                {
                    string commandName = callbackArguments[0];
                    CultureInfo culture = null;
                    if (LocalizationManager.TryGetCulture(callbackArguments[1], out culture))
                    {
                        OnLanguageSelected(new LanguageSelectedEventArgs(culture, commandName));
                    }
                }
            }
        }

        #endregion

        protected void OnLanguageSelected(LanguageSelectedEventArgs e)
        {
            // Handlers are read from the Events list under the shared key; when none are attached,
            // nothing is called.
            EventHandler<LanguageSelectedEventArgs> handler = (EventHandler<LanguageSelectedEventArgs>)this.Events[PageLanguagesBar.LanguageSelectedKey];
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    #region LanguageSelectedEventArgs

    /// <summary>
    /// Immutable carrier for the culture chosen on the bar and the command part of the postback
    /// argument, such as select or add.
    /// </summary>
    public class LanguageSelectedEventArgs : EventArgs
    {
        private CultureInfo culture;
        private string commandName;

        #region Constructor

        public LanguageSelectedEventArgs(CultureInfo culture, string commandName)
        {
            this.culture = culture;
            this.commandName = commandName;
        }

        #endregion

        #region Properties

        public CultureInfo Culture
        {
            get { return this.culture; }
        }

        public string CommandName
        {
            get { return this.commandName; }
        }

        #endregion
    }

    #endregion
}
