/*
 * Provides a string editor for picking a URL, either from the site map or from files. Child
 * controls come from ItemTemplate or, when that is unset, from the .ascx at ItemTemplatePath, with
 * an empty template as the last resort. The container finds the tab strip, multipage and the two
 * URL editors inside it. Value reads whichever editor matches the selected tab, and the tab strip
 * is hidden from users without the ManageFiles global right.
 */
using System;
using System.Web.UI;
using Telerik.Cms.Security;
using Telerik.FileManager;
using Telerik.Web.UI;
using System.IO;

namespace Telerik.Cms.Web.UI
{
    public class UrlEditorWrapper : WebUITypeEditor<string>
    {
        /// <summary>
        /// The empty begin and end tags render no wrapper element around the container.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        private UrlPickerContainer container;

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Tab 0 means the site-map editor, and any other tab means the file editor. This reads
        /// container directly, so child controls must already exist.
        /// </summary>
        public override string Value
        {
            get
            {
                if (this.container.EditorTab.SelectedIndex == 0)
                {
                    return this.container.SiteMap.Value;
                }
                return ((WebUITypeEditor<string>)this.container.Files).Value;
            }
            // Assigned values are discarded, so the value always comes from the child editors.
            set
            {
            }
        }

        private ITemplate itemTemplate;
        public ITemplate ItemTemplate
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

        public string ItemTemplatePath
        {
            get
            {
                // An unset or empty path falls back to the default template path.
                string templatePath = (string)this.ViewState["ItemTemplatePath"];
                if (!string.IsNullOrEmpty(templatePath))
                {
                    return templatePath;
                }
                else
                {
                    return "~/Sitefinity/Admin/ControlTemplates/Pages/UrlPicker.ascx";
                }
            }
            set
            {
                this.ViewState["ItemTemplatePath"] = value;
            }
        }

        protected UrlPickerContainer Container
        {
            get
            {
                return this.container;
            }
        }

        private CmsManager manager;

        #region ChildControlsCreation

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.manager = new CmsManager();
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.container = new UrlPickerContainer(this);
            // The template is loaded from disk only when none was assigned and a Page exists.
            // MapPath turns the virtual path into a physical one for the File.Exists check.
            if (this.itemTemplate == null && this.Page != null)
            {
                string templateFilePath = this.ItemTemplatePath;

                if (File.Exists(this.Page.MapPath(templateFilePath)))
                {
                    this.itemTemplate = this.Page.LoadTemplate(templateFilePath);
                }
                else
                {
                    this.itemTemplate = new DefaultTemplate();
                }
            }
            this.itemTemplate.InstantiateIn(this.container);
            // Reading these properties resolves each child once, right after the template has
            // created them, and the container caches the results.
            RadTabStrip editorTab = this.container.EditorTab;
            RadMultiPage editorMultiPage = this.container.EditorMultiPage;
            CmsUrlWebEditor sitemap = this.container.SiteMap;
            Telerik.FileManager.UrlWebEditor webEditor = this.container.Files;

            // Without the ManageFiles right the tab strip is hidden, but Value still follows its
            // SelectedIndex.
            GlobalPermission permission = new GlobalPermission(GlobalRights.ManageFiles);
            if (!permission.CheckDemand())
            {
                editorTab.Visible = false;
            }

            this.Controls.Add(this.container);
        }
        #endregion

        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// Each child is found on first access and then cached. The tab strip and multipage are
        /// found by type, and the two editors by the IDs "cmsUrlWebEditor1" and "urlWebEditor1".
        /// </summary>
        public class UrlPickerContainer : GenericContainer<UrlEditorWrapper>
        {
            public UrlPickerContainer(UrlEditorWrapper owner)
                : base(owner)
            {
            }

            private RadTabStrip editorTab;
            public RadTabStrip EditorTab
            {
                get
                {
                    if (this.editorTab == null)
                    {
                        this.editorTab = this.FindRequiredControl<RadTabStrip>();
                    }
                    return this.editorTab;
                }
            }

            private RadMultiPage editorMultiPage;
            public RadMultiPage EditorMultiPage
            {
                get
                {
                    if (this.editorMultiPage == null)
                    {
                        this.editorMultiPage = this.FindRequiredControl<RadMultiPage>();
                    }
                    return this.editorMultiPage;
                }
            }

            private CmsUrlWebEditor siteMap;
            public CmsUrlWebEditor SiteMap
            {
                get
                {
                    if (this.siteMap == null)
                    {
                        this.siteMap = this.FindRequiredControl<CmsUrlWebEditor>("cmsUrlWebEditor1");
                    }
                    return this.siteMap;
                }
            }

            private Telerik.FileManager.UrlWebEditor files;
            public Telerik.FileManager.UrlWebEditor Files
            {
                get
                {
                    if (this.files == null)
                    {
                        this.files = this.FindRequiredControl<Telerik.FileManager.UrlWebEditor>("urlWebEditor1");
                    }
                    return this.files;
                }
            }
        }
    }
}
