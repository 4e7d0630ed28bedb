/*
 * Admin panel that collects an export name and an optional description and runs the site export.
 * CreateChildControls warns when the code lacks unrestricted security permission. It then
 * instantiates a template from ItemTemplatePath, or a built-in fallback, into a Container and
 * wires the container's Command event to the export handler. The handler validates the page,
 * builds ExporterSettings from the text boxes, calls SiteExporter.Export, and shows a success
 * message or the chained error messages.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel.Design;
using System.IO;
using System.Xml.Serialization;
using Telerik.Cms.Security;
using Telerik.Cms.Resources;
using Telerik.Cms.Web.UI;
using Telerik.Web;
using Telerik.Localization;
using Telerik.Utilities;
using System.Security.Permissions;
using System.Security;

namespace Telerik.Cms.Tools.WebControls
{
    /// <summary>
    /// Control panel of the site export tool.
    /// </summary>
	public class SiteExporterPanel : ControlPanelBase
	{
		#region Fields

        private Container container;
		private ITemplate itemTemplate;
		private SiteExporter exporter;

		#endregion

		#region Constructor

        /// <summary>
        /// Creates a new instance of SiteExporterPanel class
        /// using the specified owner.
        /// </summary>
        /// <param name="exporter"></param>
		public SiteExporterPanel(SiteExporter exporter)
            : this(exporter, Messages.Tools_Export_Title)
        {
            this.exporter = exporter;
        }
		/// <summary>
		/// Creates a new instance of SiteExporterPanel class
		/// using the specified owner and title.
		/// </summary>
        /// <param name="exporter"></param>
		/// <param name="title"></param>
		public SiteExporterPanel(SiteExporter exporter, string title)
			: base(title)
		{
			this.exporter = exporter;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the path to the template used in the SiteExporterPanel.
		/// </summary>
		/// <value>The template path.</value>
		public string ItemTemplatePath
		{
			get
			{
				// A non-empty ViewState value wins; otherwise the default control template path is
				// used.
				string path = (string)ViewState["ItemTemplatePath"];
				if (!string.IsNullOrEmpty(path))
				{
					return path;
				}
				return "~/Sitefinity/Admin/ControlTemplates/Tools/Export.ascx";
			}
			set
			{
				ViewState["ItemTemplatePath"] = value;
			}
		}
		/// <summary>
		/// Gets or sets the template used in the SiteExporterPanel.
		/// </summary>
		public ITemplate ItemTemplate
		{
			get { return itemTemplate; }
			set { itemTemplate = value; }
		}

		/// <summary>
		/// Gets the HTML tag key that is rendered by the SiteExporterPanel control 
		/// when it is output to a browser that supports HTML 4.0.
		/// </summary>
		/// <value></value>
		/// <returns>The <see cref="T:System.Web.UI.HtmlTextWriterTag"/> value to use. The default is <see cref="F:System.Web.UI.HtmlTextWriterTag.Div"/>.</returns>
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		#endregion

		#region Methods
        /// <summary>
        /// Creates the child controls of the panel.
        /// </summary>
		protected override void CreateChildControls()
		{
            Controls.Clear();


            // Tests whether the running code holds full security permission. The warning is
            // informational only, and the panel is built either way.
            SecurityPermission permission = new SecurityPermission(PermissionState.Unrestricted);
            if (!System.Security.SecurityManager.IsGranted(permission))
            {
                HtmlGenericControl warningDiv = new HtmlGenericControl("div");
                warningDiv.Attributes.Add("style", "background:#FFFFE1;padding: 10px 10px 10px 3px;border:1px dashed #999;margin:10px 10px 0 0");
                warningDiv.InnerText = "This tool requires unrestricted permissions in order to work properly";
                this.Controls.Add(warningDiv);
            }

            container = new Container(this);

            // A template assigned from markup or code is kept. Otherwise the file at
            // ItemTemplatePath is loaded if it exists on disk, and the built-in
            // DefaultItemTemplate is used if it does not.
            if ((ItemTemplate == null) && (Page != null))
            {
                string templatePath = ItemTemplatePath;
                if (File.Exists(Page.MapPath(templatePath)))
                {
                    ItemTemplate = Page.LoadTemplate(templatePath);
                }
                else
                {
                    ItemTemplate = new DefaultItemTemplate();
                }
            }
            ItemTemplate.InstantiateIn(container);

            // Subscribed after instantiation; the handler then reads the template's text controls
            // through the container.
            container.Command += new CommandEventHandler(this.btnExport_Command);
			
            if (container.FaqSection != null)
            {
                // The FAQ block is optional, and its visibility follows the global showFaq
                // personalization value, with true as the default.
                container.FaqSection.Visible = Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
            }


            this.Controls.Add(container);
		}


        
        /// <summary>
        /// Runs only when the templateSettings validation group passes. The name typed by the user
        /// becomes the folder and zip name. SiteExporter rejects names that resolve outside its
        /// folders, and that ArgumentException lands in the catch like any other failure.
        /// </summary>
        private void btnExport_Command(object sender, CommandEventArgs e)
        {
            Page.Validate("templateSettings");
            if (!Page.IsValid)
                return;

            string template = container.TemplateName.Text;
            ExporterSettings settings = new ExporterSettings(template);

            if (container.TemplateDescription != null)
            {
                settings.Description = container.TemplateDescription.Text;
            }

            try 
			{
				exporter.Export(settings);

				container.ShowMessage(
					string.Format(Messages.Tools_Export_SuccessMessage, template),
					MessageMode.Success);
			} 
			catch (Exception err) 
			{
                container.ShowMessage(
                    string.Format(Messages.Tools_Export_FailureMessage, GetActualError(err)),
					MessageMode.Error);
                // Besides showing the message, the exception is logged with the exporter as its
                // source.
                Log.Exception(exporter, Messages.Tools_Export_FailureMessage, err);
			}   
        }


        /// <summary>
        /// Joins the messages of the exception and each inner exception with ': '. For example,
        /// 'Export failed' wrapping 'Access denied' gives 'Export failed: Access denied'.
        /// </summary>
        private string GetActualError(Exception err)
		{
			string msg = err.Message;
			while (err.InnerException != null)
			{
				err = err.InnerException;
				msg = msg + ": " + err.Message;
			}
			
			return msg;	
		}

		#endregion

        #region Container class

        /// <summary>
        /// Finds controls inside the instantiated template and caches them. The name box is looked
        /// up with the flag set to true and the description with false. The panel treats the
        /// description and the FAQ block as possibly null.
        /// </summary>
        private class Container : GenericContainer<SiteExporterPanel>
        {
            bool optionalControls;
            ITextControl templateName;
            ITextControl templateDescription;
            HtmlGenericControl faqSection;

            public Container(SiteExporterPanel owner)
                : base(owner)
            {
            }


            public ITextControl TemplateName
            {
                get
                {
                    // Cached only when found, so a null result is searched again on the next read.
                    if (this.templateName == null)
                    {
                        this.templateName = (ITextControl)base.FindControl(typeof(ITextControl), "templateName", true);
                    }
                    return templateName;
                }
            }


            public ITextControl TemplateDescription
            {
                get
                {
                    LoadOptionalControls();
                    return templateDescription;
                }
            }

            public HtmlGenericControl FaqSection
            {
                get
                {
                    if (this.faqSection == null)
                    {
                        this.faqSection = base.FindOptionalControl<HtmlGenericControl>("divFaq");
                    }

                    return this.faqSection;
                }
            }


            /// <summary>
            /// The flag records that the search happened, so a missing description box is looked up
            /// only once.
            /// </summary>
            void LoadOptionalControls()
            {
                if (!this.optionalControls)
                {
                    templateDescription = (ITextControl)base.FindControl(typeof(ITextControl), "templateDescription", false);
                    optionalControls = true;
                }
            }
        }

        #endregion

        #region DefaultItemTemplate class

        /// <summary>
        /// Fallback layout used when no template file exists: a fieldset with the name box
        /// prefilled as MyTemplate and an export button. It has no description box, so the
        /// description stays empty.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HtmlGenericControl div = new HtmlGenericControl("div");
                container.Controls.Add(div);

                HtmlGenericControl fieldset = new HtmlGenericControl("fieldset");
                div.Controls.Add(fieldset);

                HtmlGenericControl legend = new HtmlGenericControl("legend");
                fieldset.Controls.Add(legend);

                TextBox txtNewName = new TextBox();
                // This ID must be templateName for Container.TemplateName to find the box.
                txtNewName.ID = "templateName";
                txtNewName.Text = "MyTemplate";
                fieldset.Controls.Add(txtNewName);

                Button btnExport = new Button();
                btnExport.Text = Messages.Tools_Export;
                fieldset.Controls.Add(btnExport);
            }
        }
        #endregion

        
    }
}
