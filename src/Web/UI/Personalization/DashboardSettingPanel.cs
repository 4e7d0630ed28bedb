/*
 * Shows a settings panel of dashboard items, each with a checkbox, plus a checkbox for the main
 * section, and saves the choices as global settings. CreateChildControls instantiates the layout
 * template into a container that finds its required controls by ID. It gathers items from the
 * global dashboard settings and from web modules that implement IPersonalizedDashboard, reads each
 * item's stored visibility, and binds them to a repeater. On save, SaveSettings reads each row's
 * hidden key and checkbox back into a dictionary, adds showMainSection, and stores the values
 * through SettingManager.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using Telerik.Framework.Web;
using System.Web.UI.WebControls;

using Telerik.Web;
using System.Web.UI.HtmlControls;
using Telerik.Utilities;
using Telerik.Personalization;
using Telerik.Personalization.Configuration;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI.Personalization
{
    public class DashboardSettingPanel : Telerik.Personalization.PersonalizationSettingPanel
    {
        private ITemplate _layoutTemplate;

        private DashboardSettingPanelContainer _container;

        public override bool CanBecomeVisible
        {
            get
            {
                return true;
            }
        }

        [TemplateContainer(typeof(DashboardSettingPanel), BindingDirection.OneWay),
        DefaultValue(null),
        PersistenceMode(PersistenceMode.InnerProperty),
        Browsable(false)]
        public virtual ITemplate LayoutTemplate
        {
            get
            {
                // When no template was assigned, one is loaded from TemplatePath through
                // ControlUtils.GetTemplate and cached for later calls.
                if (_layoutTemplate == null)
                {
                    _layoutTemplate = ControlUtils.GetTemplate<DefaultTemplate>(TemplatePath);
                }

                return _layoutTemplate;
            }
            set
            {
                _layoutTemplate = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        public DashboardSettingPanel()
        {
            // Sets the panel title from the DashboardScreenTitle resource.
            base.SettingText = Telerik.Cms.Resources.Messages.DashboardScreenTitle;
        }

        protected override void CreateChildControls()
        {
            // Clearing first stops a repeated call from adding a second container.
            Controls.Clear();

            using (CodeBenchmark watch = CodeBenchmark.Start())
            {
                _container = new DashboardSettingPanelContainer(this);
                LayoutTemplate.InstantiateIn(_container);
                Controls.Add(_container);

                // Binding the data and attaching the save handler happen only when the control
                // sits on a page.
                if (Page != null)
                {
                    // Bind Main section checkbox.
                    _container.ShowMainSectionCheckBox.Checked = SettingManager.GetGlobalValue<bool>("showMainSection", true);


                    List<RecentItem> items = new List<RecentItem>();

                    // Each setting pair supplies an item's key and title. Global items come first,
                    // then each module's items in module order.
                    foreach (KeyValuePair<string, string> kvp in GlobalDashboardItems.Instance.DashboardSettings)
                    {
                        items.Add(new RecentItem(kvp.Key, kvp.Value, false));
                    }

                    foreach (Telerik.IWebModule module in ModuleManager.WebModules.Values)
                    {
                        IPersonalizedDashboard dashboardSettings = module as IPersonalizedDashboard;
                        if (dashboardSettings != null)
                        {
                            foreach (KeyValuePair<string, string> kvp in dashboardSettings.DashboardSettings)
                            {


                                items.Add(new RecentItem(kvp.Key, kvp.Value, false));
                            }
                        }
                    }


                    // Get Global recent items


                    foreach (RecentItem item in items)
                    {
                        // Each item's state is its stored global value. When none is stored, the
                        // configured visibility for that key is used.
                        item.IsChecked = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>(item.Key, ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible(item.Key));
                    }



                    // The handler must be attached before DataBind so it runs for each row as the
                    // row is created.
                    _container.ContainerRepeater.ItemDataBound += new RepeaterItemEventHandler(ContainerRepeater_ItemDataBound);
                    _container.ContainerRepeater.DataSource = items;
                    _container.ContainerRepeater.DataBind();

                    // The Click handler is attached whenever the children are created, so a
                    // postback from the button reaches SaveClicked.
                    _container.SaveButton.Click += SaveClicked;
                }
            }
        }

        private void SaveSettings()
        {
            using (CodeBenchmark watch = CodeBenchmark.Start())
            {
                Dictionary<string, bool> settings = new Dictionary<string, bool>();
                foreach (RepeaterItem item in _container.ContainerRepeater.Items)
                {
                    // Header, footer and separator rows are skipped. Each data row carries its key
                    // in the hidKey field filled during binding.
                    if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                    {
                        string key = ((HiddenField)item.FindControl("hidKey")).Value;
                        bool state = ((CheckBox)item.FindControl("chkRecentItem")).Checked;
                        // Keys must be distinct, because Dictionary.Add throws on a repeated key,
                        // including one equal to "showMainSection".
                        settings.Add(key, state);
                    }
                }
                settings.Add("showMainSection", _container.ShowMainSectionCheckBox.Checked);
                SettingManager.SaveGlobalValues(settings);
            }

            // After the values are stored, reports DashboardSettingSaved through the base class's
            // RaiseSaveClicked.
            RaiseSaveClicked(false, Messages.DashboardSettingSaved);
        }

        #region Event Handlers

        void ContainerRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Fills each data row's template controls, so every item template must contain
            // chkRecentItem, litRecentItem and hidKey.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                RecentItem currentItem = e.Item.DataItem as RecentItem;

                if (currentItem != null)
                {
                    ((CheckBox)e.Item.FindControl("chkRecentItem")).Checked = currentItem.IsChecked;
                    ((Label)e.Item.FindControl("litRecentItem")).Text = currentItem.Title;
                    ((HiddenField)e.Item.FindControl("hidKey")).Value = currentItem.Key;
                }
            }
        }

        void SaveClicked(object sender, EventArgs e)
        {
            SaveSettings();
        }
        #endregion


        /// <summary>
        /// Key and title are fixed at construction. IsChecked is filled in afterwards from stored
        /// values.
        /// </summary>
        private sealed class RecentItem
        {
            private readonly string _key;
            private readonly string _title;
            private bool _isChecked;

            #region Public properties

            public string Key
            {
                get { return _key; }
            }

            public string Title
            {
                get { return _title; }
            }

            public bool IsChecked
            {
                get { return _isChecked; }
                set { _isChecked = value; }
            }

            #endregion

            public RecentItem(string key, string title, bool isChecked)
            {
                _key = key;
                _title = title;
                _isChecked = isChecked;
            }

        }

        /// <summary>
        /// On first access, looks up the template's ShowMainCheckBox, CheckBoxContainer and
        /// SaveDashboardButton controls by ID and caches them.
        /// </summary>
        private class DashboardSettingPanelContainer : GenericContainer<DashboardSettingPanel>
        {
            private ICheckBoxControl _chkMain;
            private Repeater _container;
            private IButtonControl _btnSave;

            public ICheckBoxControl ShowMainSectionCheckBox
            {
                get
                {
                    if (_chkMain == null)
                    {
                        _chkMain = (ICheckBoxControl)FindRequiredControl<WebControl>("ShowMainCheckBox");
                    }

                    return _chkMain;
                }
            }

            public Repeater ContainerRepeater
            {
                get
                {
                    if (_container == null)
                    {
                        _container = FindRequiredControl<Repeater>("CheckBoxContainer");
                    }

                    return _container;
                }
            }

            public IButtonControl SaveButton
            {
                get
                {
                    if (_btnSave == null)
                    {
                        _btnSave = (IButtonControl)FindRequiredControl<WebControl>("SaveDashboardButton");
                    }

                    return _btnSave;
                }
            }


            public DashboardSettingPanelContainer(DashboardSettingPanel owner)
                : base(owner)
            {

            }
        }

        private class DefaultTemplate : ITemplate
        {

            #region ITemplate Members

            /// <summary>
            /// Adds no controls to the container.
            /// </summary>
            public void InstantiateIn(Control container)
            {
            }
            #endregion
        }
    }
}
