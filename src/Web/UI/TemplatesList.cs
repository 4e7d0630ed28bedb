#region Using declarations

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Permissions;


using Telerik.Cms;

#endregion

namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Summary description for TemplatesList
	/// </summary>
	public class TemplatesList : CompositeDataBoundControl
	{
        #region Private Memebers

        private CommandEventHandler onCommand;
        private IPageTemplate pageTmp;
        private LinkButton templateName;

        /// <summary>
        /// CmsManager for managing of templates   
        /// </summary>
        private CmsManager manager;
        /// <summary>
        /// Item used as a container for textbox and button
        /// </summary>
        private HtmlGenericControl newTemplateLi;
        /// <summary>
        /// Textbox containing the template name
        /// </summary>
        private TextBox templateNameTxt;

        private Button btn;
        private bool showTextBox;
        /// <summary>
        /// The ID of the added template
        /// </summary>
        private Guid addedTemplate;

        private string errorMessage;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ID of the selected template
        /// </summary>
        public Guid SelectedTemplate
        {
            get 
            {
                // Returns Guid.Empty when the stored ID is absent, empty, or no longer matches an
                // existing template. Every read costs a manager lookup.
                if (this.ViewState["selectedTemplate"] == null || 
                (Guid)this.ViewState["selectedTemplate"]==Guid.Empty ||
                    this.Manager.GetTemplate((Guid)ViewState["selectedTemplate"]) == null)
                    return Guid.Empty;
                return (Guid)this.ViewState["selectedTemplate"];
            }
            set
            {
                this.ViewState["selectedTemplate"] = value;
            }
        }

        /// <summary>
        /// Gets or sets error message
        /// </summary>
        [Browsable(false)]
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
            }
        }
        /// <summary>
        /// Determines if the inner textbox, which allow user to change the template name, should be visible
        /// </summary>
        public bool ShowTextBox
        {
            get { return this.showTextBox; }
            set { this.showTextBox = value; }
        }
        /// <summary>
        /// The template name shown in the text box before it was changed
        /// </summary>
        private string TxtBoxOldValue
        {
            get
            {
                if (this.ViewState["oldValue"] == null)
                    return string.Empty;

                return (string)this.ViewState["oldValue"];
            }
            set
            {
                this.ViewState["oldValue"] = value;
            }
        }

        /// <summary>
        /// The ID of the list item of the new template
        /// </summary>
        private string NewLi
        {
            get
            {
                if (this.ViewState["newLi"] == null)
                    return string.Empty;

                return (string)this.ViewState["newLi"];
            }
            set
            {
                this.ViewState["newLi"] = value;
            }
        }

        private CmsManager Manager
        {
            get
            {
                if (this.manager == null)
                {
                    this.manager = new CmsManager();
                }
                // Each access returns a new CmsManager, so the cached field is overwritten on
                // every use and never reused.
                return this.manager = new CmsManager();
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when a template is selected or renamed
        /// </summary>
        public event CommandEventHandler Command
        {
            add
            {
                this.onCommand += value;
            }
            remove
            {
                this.onCommand -= value;
            }
        }

        #endregion Events

        #region Overrides

        /// <summary>
        /// Gets the HTML tag key.
        /// </summary>
        /// <value>The HTML tag key.</value>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Ul;
            }
        }

        /// <summary>
        /// Adds the attributes to render.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // add a CSS class
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "templatesList");
            base.AddAttributesToRender(writer);
        }
        #region Child Controls
        /// <summary>
        /// Creates the child controls.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="dataBinding">if set to <c>true</c> [data binding].</param>
        /// <returns></returns>
        protected override int CreateChildControls(
			System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            int itemsCount = 0;
            pageTmp = null;

            // if we find some templates, create a link to each of them
            if (dataSource != null)
            {
                IEnumerator _enumerator = dataSource.GetEnumerator();

                // Every row is added as a child even when not binding, so the control tree on
                // postback matches the one from binding and the LinkButton Command events can
                // fire.
                while (_enumerator.MoveNext())
                {
                    pageTmp = (IPageTemplate)_enumerator.Current;

                    HtmlGenericControl li = new HtmlGenericControl("li");
                    // The li IDs are ordinal positions, so NewLi stays valid only while the
                    // template order is unchanged.
                    li.ID = itemsCount.ToString();
                    this.Controls.Add(li);

                    templateName = new LinkButton();
                    // The template ID doubles as the control ID, which lets
                    // templateName_Command and OnPreRender find the link with FindControl(ID).
                    templateName.ID = pageTmp.ID.ToString();
                    
                    if (dataBinding)
                    {
                        templateName.Text = HttpUtility.HtmlEncode(pageTmp.Name);
                        templateName.CommandArgument = pageTmp.ID.ToString();

                        try
                        {
                            // Check for invalid file.
                            this.Page.LoadControl("~/App_Master/" + pageTmp.MasterPage);
                        }
                        catch (HttpException)
                        {
                            // If the file is not valid mark the template as broken by setting CSS class.
                            li.Attributes.Add("class", "broken");
                        }
                    }
                    templateName.Command += new CommandEventHandler(templateName_Command);
                    templateName.CssClass = string.Empty;

                    // hide the TextBox after a template has been added
                    if (pageTmp.ID == this.addedTemplate)
                    {
                        if (dataBinding == true)
                        {
                            // The row of the copy just created is hidden while the rename textbox
                            // edits its name, and its li ID is stored so OnPreRender can show it
                            // again later.
                            li.Visible = false;
                            this.NewLi = li.ID;
                        }
                    }

                    li.Controls.Add(templateName);

                    itemsCount += 1;
                }
            }

            // show textbox and a button to allow the user change the name of the template
            newTemplateLi = new HtmlGenericControl("li");
            newTemplateLi.ID = "newTemplateLi";
            newTemplateLi.Visible = this.showTextBox;
            this.Controls.Add(newTemplateLi);

            templateNameTxt = new TextBox();
            templateNameTxt.ID = "templateNameTxt";
            // set template name
            if (SelectedTemplate != Guid.Empty)
            {
                // The lookup is repeated on purpose. SelectedTemplate returns Guid.Empty when the
                // template no longer exists, so GetTemplate cannot return null here.
                templateNameTxt.Text = Manager.GetTemplate(SelectedTemplate).Name;
            }
            newTemplateLi.Controls.Add(templateNameTxt);

            RequiredFieldValidator requiredValidator = new RequiredFieldValidator();
            requiredValidator.ID = "reqVal";
            requiredValidator.ControlToValidate = templateNameTxt.ID;
            requiredValidator.ErrorMessage = "*";
            requiredValidator.Display = ValidatorDisplay.Dynamic;

            newTemplateLi.Controls.Add(requiredValidator);

            RegularExpressionValidator regularExpressionValidator = new RegularExpressionValidator();
            regularExpressionValidator.ID = "TemplateNameRegExprValidator";
            regularExpressionValidator.ControlToValidate = templateNameTxt.ID;
            // The name must end with a letter, digit, underscore or hyphen. For example, "Copy(2)
            // of Home" passes and "Home " fails.
            regularExpressionValidator.ValidationExpression = @"[\(\)\s\a-zA-Z0-9_-]*[a-zA-Z0-9_-]$";
            regularExpressionValidator.ErrorMessage = global::Telerik.Cms.Resources.Messages.TemplateNameInvalid;
            regularExpressionValidator.Display = ValidatorDisplay.Dynamic;

            newTemplateLi.Controls.Add(regularExpressionValidator);
            // The script selects the textbox text on the client so the user can type a new name
            // straight away.
            newTemplateLi.Controls.Add(new LiteralControl("<script type=\"text/javascript\">document.getElementById('" + templateNameTxt.ClientID + "').select();</script>"));
            
            btn = new Button();
            btn.CssClass = "okButton";
            btn.Text = global::Telerik.Cms.Resources.Messages.OK;
            btn.Command += new CommandEventHandler(btn_Command);
            newTemplateLi.Controls.Add(btn);

            return itemsCount;
        }

        /// <summary>
        /// Adds a new template. Should be called in PreRender
        /// </summary>
        public void AddTemplate()
        {
            if (this.SelectedTemplate != Guid.Empty)
            {
                // Group 1 holds the copy number and group 2 holds the source name, as in "Copy(3)
                // of Home" giving 3 and "Home".
                Regex rx = new Regex(@"Copy\((\d+)\)\s+of\s+(.*)");

                this.showTextBox = true;

                IPageTemplate currentTemplate = this.Manager.GetTemplate(this.SelectedTemplate);
                IPageTemplate newTemplate = this.Manager.DuplicateTemplate(currentTemplate);
                this.addedTemplate = newTemplate.ID;

                Match m = rx.Match(currentTemplate.Name);
                
                // Template source name
                string srcTplName = currentTemplate.Name;
                if (m.Success)
                {
                    // The offset of 5 is the length of ") of ". For example, "Copy(3) of Home"
                    // gives "Home".
                    srcTplName = currentTemplate.Name.Substring(currentTemplate.Name.IndexOf(") of ") + 5);
                }

                // look for templates that are derived from the original one
                IList allTemps = this.Manager.GetTemplates();
                int count = 0;

                foreach (IPageTemplate t in allTemps)
                {
                    Regex rx2 = new Regex(@"Copy\((\d+)\)\s+of\s+");
                    Match m2 = rx2.Match(t.Name);
                    // The new number is one more than the highest copy number among names that end
                    // with the source name. For example, with "Copy(1) of Home" and "Copy(3) of
                    // Home" the new copy is "Copy(4) of Home". Because the test is EndsWith,
                    // copies of "MyHome" also count toward "Home".
                    if (
                        m2.Success && // the new name has Copy() of
                        t.Name.EndsWith(srcTplName) && // is the same as original template
                        count < int.Parse(m2.Groups[1].Value)) // get most significant Copy()
                    {
                        count = int.Parse(m2.Groups[1].Value);
                    }
                }
                count++;

                // do the name
                m = rx.Match(currentTemplate.Name);

                if (m.Success)
                {
                    newTemplate.Name = "Copy(" + count + ") of " + m.Groups[2].Value;
                }
                else
                {
                    newTemplate.Name = "Copy(" + count + ") of " + currentTemplate.Name;
                }

                // The generated name is kept so that a failed rename can restore the textbox to
                // it.
                this.TxtBoxOldValue = newTemplate.Name;

                this.SelectedTemplate = newTemplate.ID;
				try
				{
					this.Manager.SaveTemplate( newTemplate );
				}
				catch( ArgumentException ex )
				{
					// A save rejected with ArgumentException is recorded in errorMessage, and
					// OnPreRender then skips focusing the textbox. The list is rebound either way.
					this.errorMessage = ex.Message;
				}
				finally
				{
					this.Rebind();
				}
            }
        }

        #region Event handlers

        void btn_Command(object sender, CommandEventArgs e)
        {
            // hide the TextBox after Changing the name of template
            this.showTextBox = false;
            try
            {
                RenameTemplate();
                this.OnCommand(e);
            }
            catch (ArgumentException ex)
            {
                this.templateNameTxt.Text = this.TxtBoxOldValue;
                this.showTextBox = true;
                // Rename failures reach listeners as a command named "Exception", with the message
                // as the argument.
                this.OnCommand(new CommandEventArgs("Exception", ex.Message));
            }
        }

		/// <summary>
		/// Handles the Command
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A <see cref="CommandEventArgs" /> that contains event data</param>
		private void templateName_Command(object sender, CommandEventArgs e)
		{
			// The id of the pagetemplates is in the CommandArgument
			// of the LinkButton
			this.SelectedTemplate = new Guid( (string) e.CommandArgument );
			// The CommandArgument is the template ID, which is also the LinkButton's control ID.
			LinkButton lButt = (LinkButton)this.FindControl( (string)e.CommandArgument );
			lButt.CssClass = "sel";
			this.OnCommand( e );
		}
        #endregion Event handlers

        #endregion Child Controls

        /// <summary>
        /// Occurs after users click and select a template
        /// </summary>
        /// <param name="e"></param>
        protected void OnCommand(CommandEventArgs e)
        {
            if (this.onCommand != null)
            {
                this.onCommand(this, e);
            }
        }

        
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
        {
			base.OnPreRender( e );
			// DataSource must be an IList of IPageTemplate. Each entry must have a matching
			// LinkButton, otherwise setting CssClass fails on null.
			IList pageTemplates = (IList)this.DataSource;
			foreach (IPageTemplate pageTemplate in pageTemplates)
			{
				if (pageTemplate.ID != this.SelectedTemplate)
				{
					LinkButton link = (LinkButton)this.FindControl(pageTemplate.ID.ToString());
					link.CssClass = string.Empty;
					
				}
				else
				{
					LinkButton link = (LinkButton)this.FindControl(pageTemplate.ID.ToString());
					link.CssClass= "sel";
				}
			}

			// hide the TextBox if you have clicked the OK button
			this.newTemplateLi.Visible = this.showTextBox;

			if( this.newTemplateLi.Visible )
			{
				if (string.IsNullOrEmpty(this.errorMessage))
				{
					this.templateNameTxt.Focus();
				}
			}
            // hide the lable before add is done
            if (this.addedTemplate == Guid.Empty && NewLi!=string.Empty)
            {
                Control lbl = FindControl(NewLi);
                if (lbl != null)
                    lbl.Visible = !showTextBox;
            }
        }

		/// <summary>
		/// Renames the template
		/// </summary>
		private void RenameTemplate()
		{
			if (this.SelectedTemplate != Guid.Empty && this.Page.IsValid)
			{
				IPageTemplate pageTemplate = this.Manager.GetTemplate( this.SelectedTemplate, true );
				if (pageTemplate != null)
				{
					pageTemplate.Name = this.templateNameTxt.Text;
					// The rename is saved with SavePage, and the template object is passed to it
					// as it is.
					this.Manager.SavePage( pageTemplate );
					this.Rebind();
				}
			}
		}

		private void Rebind()
		{
			IList allTemps = this.Manager.GetTemplates();
			this.DataSource = allTemps;
			this.DataBind();
		}

        #endregion
    }

}
