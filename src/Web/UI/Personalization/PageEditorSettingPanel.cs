/*
 * Builds the personalization panel where a user chooses between the overlay and classic page
 * editor modes. CreateChildControls instantiates the layout template into a private container that
 * finds and caches the radio buttons and save button. On a page, it checks the radio matching the
 * stored mode, which falls back to the configured mode, and hooks the save button. SaveSettings
 * writes the chosen mode back and raises the save notification. The panel may become visible only
 * when a permission check on the root page passes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Web.UI;
using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;
using Telerik.Cms.Web.UI.Personalization;
using Telerik.Framework.Web;
using Telerik.Personalization;
using Telerik.Utilities;
using Telerik.Cms.Security;
using WebControl = System.Web.UI.WebControls.WebControl;

namespace Telerik.Cms.Web.UI.Personalization
{
    public class PageEditorSettingPanel : PersonalizationSettingPanel
    {
        /// <summary>
        /// Type passed to ControlUtils.GetTemplate in LayoutTemplate; its InstantiateIn adds no
        /// controls.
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
        /// Finds each control by ID in the instantiated template on first read and caches it; the
        /// save button found as a WebControl must implement IButtonControl for the cast to succeed.
        /// </summary>
        private class PageEditorSettingPanelContainer : GenericContainer<PageEditorSettingPanel>
        {
            #region Private fields

            private System.Web.UI.WebControls.RadioButton _rdoOverlay;
            private System.Web.UI.WebControls.RadioButton _rdoClassic;
            private System.Web.UI.WebControls.IButtonControl _btnSave;

            #endregion

            #region Public properties

            public System.Web.UI.WebControls.RadioButton OverlayRadioButton
            {
                get
                {
                    if (this._rdoOverlay == null)
                        _rdoOverlay = FindRequiredControl<System.Web.UI.WebControls.RadioButton>("OverlayRadioButton");

                    return _rdoOverlay;
                }
            }

            public System.Web.UI.WebControls.RadioButton ClassicRadioButton
            {
                get
                {
                    if (this._rdoClassic == null)
                        _rdoClassic = FindRequiredControl<System.Web.UI.WebControls.RadioButton>("ClassicRadioButton");

                    return _rdoClassic;
                }
            }

            public System.Web.UI.WebControls.IButtonControl SaveButton
            {
                get
                {
                    if (this._btnSave == null)
                        _btnSave = (System.Web.UI.WebControls.IButtonControl)FindRequiredControl<WebControl>("SavePageEditorButton");

                    return this._btnSave;
                }
            }

            #endregion

            #region Constructors

            public PageEditorSettingPanelContainer(PageEditorSettingPanel owner)
                : base(owner)
            {
            }

            #endregion
        }

        #region Private fields

        private ITemplate _layoutTemplate;
        private PageEditorSettingPanelContainer _container;

        #endregion

        #region Public properties

        /// <summary>
        /// Checks a page permission with the Modify and Create rights on the root page, loaded
        /// through a new manager on each read.
        /// </summary>
        public override bool CanBecomeVisible
        {
            get
            {
                CmsManager cmsManager = new CmsManager();
                PagePermission pagePermission = new PagePermission(cmsManager.GetRootPage(), Telerik.Security.Permissions.CrudRights.Modify | Telerik.Security.Permissions.CrudRights.Create);

                if (pagePermission.CheckDemand())
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ITemplate"/> that defines the container with layout controls for <see cref="PageEditorSettingPanel"/>
        /// </summary>
        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue(null)]
        [TemplateContainer(typeof(PageEditorSettingPanel), BindingDirection.OneWay)]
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

        public PageEditorSettingPanel()
        {
            this.SettingText = Resources.Messages.PageEditorScreenTitle;
        }

        #endregion

        #region Overridden methods

        protected override void CreateChildControls()
        {
            // Clearing first means a rebuild replaces the container instead of adding a second
            // one.
            Controls.Clear();
            using (CodeBenchmark.Start())
            {
                _container = new PageEditorSettingPanelContainer(this);

                this.LayoutTemplate.InstantiateIn(this._container);

                Controls.Add(this._container);

                // Without a page the container is built but no radio is set and the save handler
                // is not attached.
                if (Page != null)
                {
                    //editor mode selection
                    EditPageUIMode editPageUIMode = SettingManager.GetGlobalValue<EditPageUIMode>("pageEditorMode", ConfigHelper.Handler.PageEditorUIMode);
                    // Any mode other than Classic checks the overlay button.
                    if (editPageUIMode == EditPageUIMode.Classic)
                        _container.ClassicRadioButton.Checked = true;
                    else
                        _container.OverlayRadioButton.Checked = true;

                    //save button
                    this._container.SaveButton.Click += new EventHandler(SaveClicked);
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Starts from the configured mode. A checked overlay button wins over the classic one, and
        /// when neither is checked the configured mode is stored. Needs the container built by
        /// CreateChildControls.
        /// </summary>
        private void SaveSettings()
        {
            using (CodeBenchmark.Start())
            {
                EditPageUIMode editPPageUIMode = ConfigHelper.Handler.PageEditorUIMode;

                if (_container.OverlayRadioButton.Checked)
                    editPPageUIMode = EditPageUIMode.Overlay;
                else if (_container.ClassicRadioButton.Checked)
                    editPPageUIMode = EditPageUIMode.Classic;

                SettingManager.SaveGlobalValue<EditPageUIMode>("pageEditorMode", editPPageUIMode);
            }
            // Raised after the mode is stored, with the page editor save message.
            RaiseSaveClicked(false, Messages.PageEditorSettingSaved);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            this.SaveSettings();
        }
        #endregion
    }

}
