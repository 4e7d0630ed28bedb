/*
 * Builds the general personalization panel, where a user picks a preferred language, a start
 * screen and whether the FAQ is shown. CreateChildControls instantiates the layout template into a
 * private container, which finds the named controls on first use and caches them. When the panel
 * is on a page, it fills the controls from stored global settings, language data and the main menu
 * data, and hooks the save button. SaveSettings later reads the same cached controls and writes
 * the choices back through SettingManager, so CreateChildControls must have run before a save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI.Personalization;
using Telerik.Framework.Web;
using Telerik.Localization;
using Telerik.Personalization;
using Telerik.UI;
using Telerik.Utilities;
using Telerik.Web;
using WebControl = System.Web.UI.WebControls.WebControl;

namespace Telerik.Cms.Web.UI.Personalization
{
    public class GeneralSettingPanel : PersonalizationSettingPanel
    {
        /// <summary>
        /// Type passed to ControlUtils.GetTemplate in LayoutTemplate; its InstantiateIn adds no
        /// controls to the container.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                //do nothing
            }

            #endregion
        }
        /// <summary>
        /// Each property finds its control by ID in the instantiated template on first read and
        /// caches it in a field, so later reads skip the lookup.
        /// </summary>
        private class GeneralSettingPanelContainer : GenericContainer<GeneralSettingPanel>
        {
            #region Private fields

            private HtmlGenericControl _languageContainer;
            private System.Web.UI.WebControls.ListControl _ddlLanguage;
            private System.Web.UI.WebControls.ListControl _ddlScreen;
            private ICheckBoxControl _chkShowFaq;
            private System.Web.UI.WebControls.IButtonControl _btnSave;

            #endregion

            #region Public properties

            public HtmlGenericControl LanguageContainer
            {
                get
                {
                    if (this._languageContainer == null)
                        _languageContainer = FindRequiredControl<HtmlGenericControl>("LanguageContainer");

                    return _languageContainer;
                }
            }

            public System.Web.UI.WebControls.ListControl LanguageDropDownList
            {
                get
                {
                    if (this._ddlLanguage == null)
                    {
                        this._ddlLanguage = FindRequiredControl<System.Web.UI.WebControls.ListControl>("LanguageDropDownList");
                    }

                    return this._ddlLanguage;
                }
            }

            public System.Web.UI.WebControls.ListControl ScreenDropDownList
            {
                get
                {
                    if (this._ddlScreen == null)
                    {
                        this._ddlScreen = FindRequiredControl<System.Web.UI.WebControls.ListControl>("ScreenDropDownList");
                    }
                    return this._ddlScreen;
                }
            }

            public ICheckBoxControl ShowFaqCheckBox
            {
                get
                {
                    if (this._chkShowFaq == null)
                    {
                        // The control is looked up as a WebControl and then cast, so a control
                        // with this ID that does not implement ICheckBoxControl makes the cast
                        // throw InvalidCastException.
                        this._chkShowFaq = (ICheckBoxControl)FindRequiredControl<WebControl>("FaqCheckBox");
                    }
                    return _chkShowFaq;
                }
            }

            public System.Web.UI.WebControls.IButtonControl SaveButton
            {
                get
                {
                    if (this._btnSave == null)
                    {
                        // Same lookup-and-cast pattern as the FAQ check box: the control found
                        // under this ID must implement IButtonControl.
                        this._btnSave = (System.Web.UI.WebControls.IButtonControl)FindRequiredControl<WebControl>("SaveGeneralButton");
                    }
                    return this._btnSave;
                }
            }

            #endregion

            #region Constructors

            public GeneralSettingPanelContainer(GeneralSettingPanel owner)
                : base(owner)
            {
            }

            #endregion


        }

        #region Private fields

        private ITemplate _layoutTemplate;
        private GeneralSettingPanelContainer _container;

        #endregion
        
        #region Public properties

        /// <summary>
        /// The panel has no permission check: it is always allowed to become visible.
        /// </summary>
        public override bool CanBecomeVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ITemplate"/> that defines the container with layout controls for <see cref="GeneralSettingPanel"/>
        /// </summary>
        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue(null)]
        [TemplateContainer(typeof(GeneralSettingPanel), BindingDirection.OneWay)]
        public virtual ITemplate LayoutTemplate
        {
            // A template set through the setter is used as is; otherwise one is loaded from
            // TemplatePath on the first read and kept.
            get
            {
                if (this._layoutTemplate == null)
                    _layoutTemplate = ControlUtils.GetTemplate<DefaultTemplate>(TemplatePath);

                return _layoutTemplate;
            }
            set
            {
                this._layoutTemplate = value;
            }
        }

        /// <summary>
        /// Get the HTML tag name for the control
        /// </summary>
        /// <value>The tag name.</value>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        #endregion

        #region Constructors

        public GeneralSettingPanel()
        {
            this.SettingText = Messages.GeneralScreenTitle;
        }

        #endregion

        #region Overridden methods

        protected override void CreateChildControls()
        {
            // Clearing first means a second call replaces the container instead of adding another
            // one beside it.
            Controls.Clear();
            using (CodeBenchmark.Start())
            {
                this._container = new GeneralSettingPanelContainer(this);
                // The template is instantiated before the container is added, and the container's
                // controls are read only after this step.
                this.LayoutTemplate.InstantiateIn(this._container);
                Controls.Add(this._container);

                // Without a page the container is still built, but no control is filled and the
                // save handler is not attached.
                if (Page != null)
                {
                    //languages
                    bool showLanguage = LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None;
                    // With localization off, the language block is hidden and the list is neither
                    // filled nor saved.
                    this._container.LanguageContainer.Visible = showLanguage;

                    if (showLanguage)
                    {
                        System.Web.UI.WebControls.ListControl ddlLanguage = _container.LanguageDropDownList;
                        // Cleared so that a rebuild does not duplicate cultures; each item shows
                        // the culture's native name and holds its name as the value, for example
                        // "Deutsch" and "de-DE".
                        ddlLanguage.Items.Clear();

                        foreach (CultureInfo culture in LocalizationManager.Cultures.Values)
                        {
                            ddlLanguage.Items.Add(new System.Web.UI.WebControls.ListItem(culture.NativeName, culture.Name));
                        }

                        if (ddlLanguage.Items.Count > 0)
                        {
                            // The stored language wins, and the default culture's name is used
                            // when none is stored; a value matching no item leaves the list's
                            // selection unchanged.
                            string preferredLanguage = SettingManager.GetGlobalValue<string>("preferredLanguage");

                            if (string.IsNullOrEmpty(preferredLanguage))
                                preferredLanguage = LocalizationManager.DefaultCulture.Name;

                            if (!string.IsNullOrEmpty(preferredLanguage))
                                SelectListByValue(ddlLanguage, preferredLanguage);
                        }
                    }

                    //screens menu
                    MainMenuSourceView view = new MainMenuSourceView(new System.Web.UI.WebControls.SqlDataSource(), null);
                    // The menu view's data is read as a DataView and its table is disposed after
                    // the list is filled; with no rows the screen list keeps what the template
                    // gave it.
                    using (DataTable dataTable = ((DataView)view.GetData()).Table)
                    {
                        if (dataTable.Rows.Count > 0)
                        {
                            System.Web.UI.WebControls.ListControl ddlScreen = _container.ScreenDropDownList;
                            ddlScreen.Items.Clear();
                            foreach (DataRow row in dataTable.Rows)
                            {
                                // Each row is offered, but LoadScreens adds only rows that have no
                                // children.
                                LoadScreens(ddlScreen, row);
                            }
                            string preferredStartPage = SettingManager.GetGlobalValue<string>("startPage");
                            // The stored start page is matched in the current language. One that no
                            // longer matches any item is ignored, and the list keeps its default
                            // selection.
                            if (!string.IsNullOrEmpty(preferredStartPage))
                                SelectListByValue(ddlScreen, UrlHelper.ResolveLanguageUrl(preferredStartPage));
                        }
                    }

                    //faq
                    this._container.ShowFaqCheckBox.Checked = SettingManager.GetGlobalValue<bool>("showFaq", true);

                    //save button
                    this._container.SaveButton.Click += new EventHandler(SaveClicked);
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Writes the three settings from the cached controls. The language is saved only when
        /// localization is on and an item is selected. The start page is saved only when one is
        /// selected, and it is passed through UnresolveLanguageUrl only when localization is on.
        /// The FAQ flag is always saved.
        /// </summary>
        private void SaveSettings()
        {
            using (CodeBenchmark.Start())
            {
                if (LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None
                    && this._container.LanguageDropDownList.SelectedItem != null)
                {
                    string language = this._container.LanguageDropDownList.SelectedItem.Value;
                    SettingManager.SaveGlobalValue<string>("preferredLanguage", language);
                }

                if (this._container.ScreenDropDownList.SelectedItem != null)
                {
                    string startPage = this._container.ScreenDropDownList.SelectedItem.Value;
                    if (LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None)
                    {
                        startPage = UrlHelper.UnresolveLanguageUrl(startPage);
                    }
                    SettingManager.SaveGlobalValue<string>("startPage", startPage);
                }

                SettingManager.SaveGlobalValue<bool>("showFaq", this._container.ShowFaqCheckBox.Checked);
            }
            // Raised after the benchmark scope ends, with the message for a successful general
            // save.
            RaiseSaveClicked(false, Messages.GeneralSettingSaved);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            this.SaveSettings();
        }
        #endregion
        #region Utility methods

        /// <summary>
        /// FindByValue needs an exact value match; with no match the current selection is kept.
        /// </summary>
        private static void SelectListByValue(System.Web.UI.WebControls.ListControl list, string value)
        {
            //Select the item in DropDrop list based on value
            System.Web.UI.WebControls.ListItem item = list.Items.FindByValue(value);
            if (item != null)
            {
                list.SelectedIndex = list.Items.IndexOf(item);
            }
        }

        /// <summary>
        /// A row is a leaf when no row in the same table has it as ParentID. For example, a row
        /// with ID 7 is skipped if any row has ParentID 7, and a leaf becomes an item whose text is
        /// its path and whose value is its NavigateUrl.
        /// </summary>
        private static void LoadScreens(System.Web.UI.WebControls.ListControl list, DataRow row)
        {
            int itemID = (int)row["ID"];

            DataRow[] childRows = row.Table.Select(String.Format("ParentID = {0}", itemID));

            if (childRows.Length == 0)
            {
                string text = BuildPath(row);
                string navigateUrl = (string)row["NavigateUrl"];
                list.Items.Add(new System.Web.UI.WebControls.ListItem(text, navigateUrl));
            }
        }

        /// <summary>
        /// Walks up the ParentID chain collecting each row's text, then reverses and joins the
        /// texts with " &gt; ". For example, "Users" whose parent "Admin" has no parent gives
        /// ["Users", "Admin"], which becomes "Admin &gt; Users". A ParentID that is DBNull, not an
        /// int or zero counts as a root.
        /// </summary>
        private static string BuildPath(DataRow row)
        {
            int parentID = 0;
            string text = (string)row["Text"];

            if (row["ParentID"] != DBNull.Value)
            {
                try
                {
                    parentID = (int)row["ParentID"];
                }
                catch (InvalidCastException)
                {
                }
            }

            if (parentID == 0)
                return text;

            List<string> items = new List<string>();

            items.Add(text);

            DataRow[] parentColumn = row.Table.Select(String.Format("ID = {0}", parentID));

            // If the parent ID matches no row, only the row's own text is in the list and it is
            // returned alone.
            if (parentColumn.Length > 0)
            {
                while (parentColumn != null && parentColumn.Length > 0)
                {
                    DataRow parentRow = parentColumn[0];
                    text = (string)parentRow["text"];

                    items.Add(text);
                    parentID = 0;

                    if (parentRow["ParentID"] != DBNull.Value)
                    {
                        try
                        {
                            parentID = (int)parentRow["ParentID"];
                        }
                        catch (InvalidCastException)
                        {
                        }
                    }

                    // The walk stops at a root or when a parent ID matches no row.
                    if (parentID == 0)
                        parentColumn = null;
                    else
                        parentColumn = parentRow.Table.Select(String.Format("ID = {0}", parentID));
                }
            }

            if (items.Count > 1)
            {
                items.Reverse();
                return string.Join(" > ", items.ToArray());
            }

            // Reached only when no parent text was added, so this is the row's own text.
            return items[0];
        }

        #endregion
    }
}
