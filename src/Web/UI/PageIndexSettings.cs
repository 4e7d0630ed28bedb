/*
 * Renders an editing form for three page-indexing options and converts it to and from a string
 * dictionary. A caller hands the stored values to InitSettings before the child controls are
 * built. CreateChildControls then fills either a user-control template found at
 * ControlTemplatePath or the built-in DefaultTemplate, and GetSettings reads the form back into a
 * new dictionary. The root page is chosen through a PropertyEditorDialog opened by the Select
 * button; its reply sets both the URL textbox and startingNodeId, and that id is carried across
 * postbacks in control state rather than view state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Web;

using Telerik.Web.UI;
using Telerik.Framework;
using Telerik.Framework.Web;
using Telerik.Cms.Configuration;
using Telerik.Framework.Search;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:PageIndexSettings runat=server></{0}:PageIndexSettings>")]
    [DefaultProperty("Text")]
    public class PageIndexSettings : CompositeControl, ISettingsControl
    {
        /// <summary>
        /// The dictionary passed to InitSettings, not a copy, until GetSettings replaces it with a
        /// new one; it may be null.
        /// </summary>
        private IDictionary<string, string> settings;
        /// <summary>
        /// Fallback layout used when no template file exists at ControlTemplatePath; its control
        /// IDs are the ones Container searches for, so renaming any of them breaks those lookups.
        /// </summary>
        protected class DefaultTemplate : ITemplate
        {
            private TextBox txtRootUrl;
            private CheckBox nonPublic;
            private CheckBox indexOnPublish;
            private IDictionary<string, string> settings;

            public DefaultTemplate(IDictionary<string, string> settings)
            {
                this.settings = settings;
            }

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl container1 = new HtmlGenericControl("fieldset");

                nonPublic = new CheckBox();
                nonPublic.ID = "indexNonPublicPages";
                nonPublic.Text = "Index non public pages: ";
                string val;
                // A missing key leaves the control at its default; a present flag value must be
                // text bool.Parse accepts, such as "True" or "false", or it throws.
                if (settings.TryGetValue("IndexNonPublicPages", out val))
                {
                    nonPublic.Checked = bool.Parse(val);
                }
                container1.Controls.Add(nonPublic);
                container1.Controls.Add(new LiteralControl("<br />"));
                Label label = new Label();
                label.Text = "Root page to index: ";
                container1.Controls.Add(label);
                this.txtRootUrl = new TextBox();
                this.txtRootUrl.ID = "rootPageToIndex";
                if (settings.TryGetValue("StartingNodeUrl", out val))
                {
                    txtRootUrl.Text = val;
                }
                container1.Controls.Add(this.txtRootUrl);
                System.Web.UI.WebControls.Button urlPicker = new System.Web.UI.WebControls.Button();
                urlPicker.ID = "urlPicker";
                urlPicker.Text = "Select...";
                container1.Controls.Add(urlPicker);
                container1.Controls.Add(new LiteralControl("<br />"));

                indexOnPublish = new CheckBox();
                indexOnPublish.ID = "fireIndexEventOnPagePublished";
                indexOnPublish.Text = "Reindex on every page publish: ";
                if (settings.TryGetValue("FireIndexEventOnPagePublished", out val))
                {
                    indexOnPublish.Checked = bool.Parse(val);
                }
                container1.Controls.Add(indexOnPublish);
                container1.Controls.Add(new LiteralControl("<br />"));

                container.Controls.Add(container1);
            }
        }

        /// <summary>
        /// These empty overrides stop the control from writing its own outer tag, so only the child
        /// markup reaches the page.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer) { }
        public override void RenderEndTag(HtmlTextWriter writer) { }

        /// <summary>
        /// Kept in view state; when never set, the getter returns the built-in admin template path,
        /// which CreateChildControls uses only if that file exists on disk.
        /// </summary>
        public string ControlTemplatePath
        {
            get
            {
                object path = base.ViewState["ControlTemplatePath"];
                if (path == null) return "~/Sitefinity/Admin/ControlTemplates/Pages/IndexSettingsControl.ascx";
                return (string)path;
            }
            set
            {
                base.ViewState["ControlTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Locates the four form controls in whichever template was instantiated and caches each
        /// after its first lookup; the checkboxes and the textbox are cast to interfaces, so a
        /// template may use any control with the matching ID that implements them.
        /// </summary>
        protected class Container : GenericContainer<PageIndexSettings>
        {
            ICheckBoxControl indexNonPublicPages;
            public ICheckBoxControl IndexNonPublicPages
            {
                get
                {
                    if (this.indexNonPublicPages == null)
                    {
                        this.indexNonPublicPages = (ICheckBoxControl)FindControl(typeof(ICheckBoxControl), "indexNonPublicPages", true);
                    }
                    return this.indexNonPublicPages;
                }
            }

            ICheckBoxControl fireIndexEventOnPagePublished;
            public ICheckBoxControl FireIndexEventOnPagePublished
            {
                get
                {
                    if (this.fireIndexEventOnPagePublished == null)
                    {
                        this.fireIndexEventOnPagePublished = (ICheckBoxControl)FindControl(typeof(ICheckBoxControl), "fireIndexEventOnPagePublished", true);
                    }
                    return this.fireIndexEventOnPagePublished;
                }
            }

            IEditableTextControl rootPageToIndex;
            public IEditableTextControl RootPageToIndex
            {
                get
                {
                    if (this.rootPageToIndex == null)
                    {
                        this.rootPageToIndex = (IEditableTextControl)FindControl(typeof(IEditableTextControl), "rootPageToIndex", true);
                    }
                    return this.rootPageToIndex;
                }
            }

            IButtonControl urlPicker;
            public IButtonControl UrlPicker
            {
                get
                {
                    if (this.urlPicker == null)
                    {
                        // The button is found as a plain Control and then cast, so a control with
                        // this ID that is not an IButtonControl fails the cast.
                        this.urlPicker = (IButtonControl)this.FindRequiredControl<Control>("urlPicker");
                    }
                    return this.urlPicker;
                }
            }

            public Container(PageIndexSettings owner)
                : base(owner)
            {
            }
        }

        private ITemplate controlTemplate;
        private PageIndexSettings.Container ctrlContainer;
        private PropertyEditorDialog editorDialog;

        private string startingNodeId;
        public string StaringNodeId
        {
            get { return startingNodeId; }
            set { startingNodeId = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Control state is only saved and loaded for controls that register here, so without
            // this call startingNodeId would be lost on every postback.
            if (this.Page != null)
                this.Page.RegisterRequiresControlState(this);
        }

        protected override void LoadControlState(object savedState)
        {
            object[] state = (object[])savedState;
            this.startingNodeId = (string)state[0];
        }

        protected override object SaveControlState()
        {
            return new object[] { this.startingNodeId };
        }

        protected override void CreateChildControls()
        {
            this.ctrlContainer = new PageIndexSettings.Container(this);

            // The template is kept in a field, so a later rebuild reuses it without checking the
            // file again.
            if (this.controlTemplate == null)
            {
                if (File.Exists(Page.MapPath(ControlTemplatePath)))
                {
                    this.controlTemplate = this.Page.LoadTemplate(ControlTemplatePath);
                }
                else
                {
                    this.controlTemplate = new DefaultTemplate(this.settings);
                }
            }
            this.controlTemplate.InstantiateIn(ctrlContainer);
            // Values are pushed in again after instantiation because a template loaded from a file
            // does not read the dictionary itself. When the dictionary is non-empty, all three
            // keys must be present and both flags must parse, or the indexer or bool.Parse throws.
            if (this.settings != null && this.settings.Count > 0)
            {
                ctrlContainer.IndexNonPublicPages.Checked = bool.Parse(settings["IndexNonPublicPages"]);
                ctrlContainer.RootPageToIndex.Text = settings["StartingNodeUrl"];
                ctrlContainer.FireIndexEventOnPagePublished.Checked = bool.Parse(settings["FireIndexEventOnPagePublished"]);
                if (!this.settings.ContainsKey("StartingNodeId"))
                {
                    // The dictionary is the caller's instance, so this default id is added to the
                    // caller's dictionary as well.
                    this.settings.Add("StartingNodeId", Guid.Empty.ToString());
                }
            }
            editorDialog = new PropertyEditorDialog();
            editorDialog.TypeContainer = this;

            editorDialog.PropertyChanged += new PropertyValueChangedEventHandler(EditorDialog_PropertyChanged);
            this.Controls.Add(editorDialog);

            // The command name is the editor type's full name, a comma and space, then the
            // assembly's simple name: an assembly string of the form "Name, Version=...,
            // Culture=..." is cut at its first comma to leave "Name". UrlPicker_Command passes
            // this string and the argument on to the dialog.
            ctrlContainer.UrlPicker.CommandName = typeof(PageIndexUrlWebEditor).FullName + ", " + typeof(PageIndexUrlWebEditor).Assembly.ToString().Substring(0, typeof(PageIndexUrlWebEditor).Assembly.ToString().IndexOf(','));
            ctrlContainer.UrlPicker.CommandArgument = "StartingNode";
            ctrlContainer.UrlPicker.Command += new CommandEventHandler(UrlPicker_Command);

            this.Controls.Add(this.ctrlContainer);
        }

        public void InitSettings(IDictionary<string, string> indexSettings)
        {
            settings = indexSettings;
            // A node id already set, for example one restored from control state or picked in the
            // dialog, is not overwritten by the stored value.
            if (settings != null && startingNodeId == null)
                settings.TryGetValue("StartingNodeId", out startingNodeId);
        }

        private void UrlPicker_Command(object sender, CommandEventArgs e)
        {
            string propName = (string)e.CommandArgument;

            // Opens the dialog for the StartingNode property, with the current URL text as the
            // starting value and this control as the owner.
            editorDialog.Show(propName, e.CommandName, this.ctrlContainer.RootPageToIndex.Text, this);
        }

        private void EditorDialog_PropertyChanged(object source, PropertyValueChangedEventArgs e)
        {
            // The reply must contain at least one ';'. The text before it becomes the node id and
            // the text after it the URL, so "id1;/home" gives startingNodeId "id1" and textbox
            // "/home"; any further parts are ignored.
            string[] values = ((string)e.PropertyValue).Split(';');
            startingNodeId = values[0];
            ctrlContainer.RootPageToIndex.Text = values[1];
        }

        public IDictionary<string, string> GetSettings()
        {
            // Each call builds a new dictionary from the live control values, so other keys the
            // caller had stored are not carried over; StartingNodeId is written even when it is
            // null.
            this.settings = new Dictionary<string, string>();
            settings["IndexNonPublicPages"] = ctrlContainer.IndexNonPublicPages.Checked.ToString();
            settings["StartingNodeUrl"] = ctrlContainer.RootPageToIndex.Text;
            settings["FireIndexEventOnPagePublished"] = ctrlContainer.FireIndexEventOnPagePublished.Checked.ToString();
            settings["StartingNodeId"] = startingNodeId;

            return settings;
        }
    }
}
