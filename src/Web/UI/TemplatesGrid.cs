using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.IO;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design.Serialization;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web.Configuration;

using Telerik.Web.UI;
using Telerik.Cms;


namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Summary description for TemplatesGrid.
	/// </summary>
	public class TemplatesGrid : CompositeControl
	{
        #region Nested Class

        /// <summary>
        /// A nested container to checkout the controls on the Design Template
        /// </summary>
        public class ListContainer : GenericContainer<TemplatesGrid>
        {
            private GridView grid;

            public ListContainer(TemplatesGrid owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Gets the grid view on the Design Template
            /// </summary>
            /// <value></value>
            public GridView Grid
            {
                get
                {
                    if (this.grid == null)
                        this.grid = this.FindRequiredControl<GridView>("GridView1");

                    return this.grid;
                }
            }
        }

        #endregion Nested Class

        #region Private Fields


        private EventHandler onDelete;
        private ITemplate listTemplate;
        private ListContainer listCnt;
        private PageTemplatesDataSource dataSource;
        private CmsManager manager;
        private GridView grid;
        private string theme;
        private bool refreshNeeded;
        private TemplateEditor parentEditor;

        /// <summary>
        /// Holds index of the cell containing TemplatePages control
        /// </summary>
        private int pagesCellIndex = -2;
        /// <summary>
        /// Holds index of the cell containing "Theme" text data
        /// </summary>
        private int themeCellIndex = -2;
        /// <summary>
        /// Holds index of the cell containing "Delete" button
        /// </summary>
        private int deleteBtnCellIndex = -2;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="TemplatesGrid"/> object.
        /// </summary>
		public TemplatesGrid( TemplateEditor parent )
		{
            this.parentEditor = parent;
		}

		#endregion  Constructors

		#region Properties

        /// <summary>
        /// Gets or sets the ListTemplatePath
        /// </summary>
		public string ListTemplatePath
		{
			get
			{
				string listTemplatePath = this.ViewState["ListTemplatePath"] as string;

				if( !String.IsNullOrEmpty( listTemplatePath ) )
				{
					return listTemplatePath;
				}

				return String.Empty;
			}
			set
			{
				this.ViewState["ListTemplatePath"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the user list template instance.
		/// </summary>
		[Browsable( false )]
		[PersistenceMode( PersistenceMode.InnerProperty )]
		[TemplateContainer( typeof( TemplatesGrid ) )]
		[DefaultValue( ( string )null )]
		public System.Web.UI.ITemplate ListTemplate
		{
			get
			{
				return this.listTemplate;
			}
			set
			{
				this.listTemplate = value;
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
                return manager;
            }
        }

		#endregion Properties

		#region Overrides

		#region RenderBeginTag
		/// <summary>
		/// Renders the opening tag of the control into the specified writer.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderBeginTag( HtmlTextWriter writer )
		{
			//Overriden since here we do not render the inner controls of the Web Control but the user template
		}

		#endregion RenderBeginTag

		#region RenderEndTag

		/// <summary>
		/// Renders the closing tag of the control into the specified writer.
		/// </summary>
		/// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"></see> that represents the output stream to render HTML content on the client.</param>
		public override void RenderEndTag( HtmlTextWriter writer )
		{
			//Overriden since here we do not render the inner controls of the Web Control but the user template
		}

		#endregion RenderEndTag
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Load"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );
			// Built at once, so that the grid asks for its control state at the same point of every
			// request: Mono hands control state out by the order in which controls ask for it.
			this.EnsureChildControls();
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			// Clearing the message on every load means a message only lasts for the request that
			// set it.
			ShowMessage( String.Empty, MessageMode.None );
		}

		#region CreateChildControls

		/// <summary>
		/// When overridden in a derived class, creates the child controls in preparation for posting back or rendering.
		/// </summary>
		protected override void CreateChildControls()
		{
            this.dataSource = new PageTemplatesDataSource();
            this.dataSource.ID = "dataSource";
            this.dataSource.ObjectCreating += new PagesDataSourceObjectEventHandler(dataSource_ObjectCreating);
            this.dataSource.Deleted += new ObjectDataSourceStatusEventHandler(dataSource_Deleted);
            this.Controls.Add(this.dataSource);

			this.listCnt = new ListContainer( this );
			
			// List template processing
			if( this.listTemplate == null && this.Page != null )
			{
				string templatePath = this.ListTemplatePath;
				if( string.IsNullOrEmpty( templatePath ) )
				{
					templatePath = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplatesGrid.ascx";
				}

				// A missing file falls back to DefaultListTemplate. That template adds no
				// controls, so the required lookup of "GridView1" below then fails.
				if( !string.IsNullOrEmpty( templatePath ) && System.IO.File.Exists( this.Page.MapPath( templatePath ) ) )
				{
					this.listTemplate = this.Page.LoadTemplate( templatePath );
				}
				else
				{
					this.listTemplate = new DefaultListTemplate( this );
				}
			}

			this.listTemplate.InstantiateIn( this.listCnt );
			// update reference to the grid
			this.grid = listCnt.Grid;
			// The data source must already be in Controls with this ID for the grid to resolve
			// DataSourceID.
			grid.DataSourceID = dataSource.ID;
			// The key name "ID" is what makes SelectedValue a Guid in grid_SelectedIndexChanged.
			grid.DataKeyNames = new string[] { "ID" };
            grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
            grid.RowDataBound += new GridViewRowEventHandler(grid_RowDataBound);
			
			this.Controls.Add( this.listCnt );
		}

		#endregion CreateChildControls

        public void ShowMessage(string message, MessageMode msgMode)
        {
            // EnsureChildControls can call CreateChildControls, so calling ShowMessage from OnLoad
            // forces the container and grid to be built at that point.
            this.EnsureChildControls();

            // prepare and show the message
            if (this.listCnt != null)
            {
                this.listCnt.ShowMessage(message, msgMode);
            }
        }


        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender (e);

            if (this.refreshNeeded)
            {
                // Rebinding is deferred to PreRender so that deletes and selections made during
                // postback events show up in the same response.
                this.grid.DataBind();
            }
        }

        /// <summary>
        /// Handles the RowDataBound by adding the Pages values to the control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                CmsTemplateInfo templateInfo = (CmsTemplateInfo)e.Row.DataItem;

                // The cell holding each control is looked up once, on the first data row, and that
                // index is reused for every later row of this control instance.
                TemplatePages templatePages =
                    (TemplatePages)FindRowControl(e.Row, "templatePages", typeof(TemplatePages), ref this.pagesCellIndex);

                // nested control with pages
                if (templatePages != null)
                {
                    templatePages.TemplateIndex = e.Row.RowIndex;
                    templatePages.DataSource = templateInfo.Template.Pages;
                    templatePages.DataBind();
                }


                LinkButton deleteButton =
                    (LinkButton)FindRowControl(e.Row, "cmdDelete", typeof(LinkButton), ref this.deleteBtnCellIndex);

                if (deleteButton != null)
                {
                    deleteButton.Attributes.Add("onclick",
                        "return confirm('" + string.Format(global::Telerik.Cms.Resources.Messages.PagesUsesTemplate, templateInfo.Template.Pages.Count) + "');");
                }

                // Column 2 is assumed to be the theme column. An empty cell renders as "&nbsp;",
                // which counts as no theme.
                if (string.IsNullOrEmpty(e.Row.Cells[2].Text) ||
                    e.Row.Cells[2].Text == "&nbsp;")
                {
                    // The configured default theme is read once per control instance and cached in
                    // the field. If the config read throws, theme stays null and the read is tried
                    // again on the next row.
                    if (theme == null)
                    {
                        try
                        {
                            PagesSection section =
                                (PagesSection)ConfigurationManager.GetSection("system.web/pages");

                            if (section != null)
                            {
                                theme = section.Theme;
                            }
                            else
                            {
                                theme = string.Empty;
                            }
                        }
                        catch { }
                    }

                    if (!string.IsNullOrEmpty(theme))
                    {
                        e.Row.Cells[2].Text = theme;
                    }
                    else e.Row.Cells[2].Text = global::Telerik.Cms.Resources.Messages.NoTheme;
                }

                // The master page is loaded only as a check. An HttpException marks the row with
                // the "gridBroken" class, and any other exception type propagates.
                try
                {
                    // Check for invalid file.
                    Page.LoadControl("~/App_Master/" + templateInfo.MasterPage);
                }
                catch (HttpException)
                {
                    e.Row.CssClass = "gridBroken";
                }
            }
        }

        /// <summary>
        /// Finds and caches the cell with the desired control
        /// </summary>
        /// <param name="row"></param>
        /// <param name="controlId"></param>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        private Control FindRowControl(GridViewRow row, string controlId, Type searchType, ref int cellIndex)
        {
            Control theFoundControl = null;
            // Only the first call scans the cells. Later calls, even for a row laid out
            // differently, search only the cached cell.
            if (cellIndex == -2)
            {
                cellIndex = -1;

                for (int i = 0; i < row.Cells.Count; i++)
                {
                    Control control = row.Cells[i].FindControl(controlId);
                    if (control != null && searchType.IsAssignableFrom(control.GetType()))
                    {
                        cellIndex = i;
                        theFoundControl = control;
                        break;
                    }
                }
            }

            // On the first call the control is already found, so the second lookup is skipped.
            // When the cell was not found (-1), null is returned without searching.
            if (cellIndex > -1 && theFoundControl == null)
            {
                theFoundControl = row.Cells[cellIndex].FindControl(controlId);
            }

            return theFoundControl;
        }

        /// <summary>
        /// Refreshes the grids data
        /// </summary>
        public void Refresh()
        {
            this.refreshNeeded = true;
        }

        #region dataSource Events

        //Raised before any operation of the data source is occurs
        private void dataSource_ObjectCreating(object sender, PagesDataSourceEventArgs e)
        {
            // All data source operations share this control's single lazily created CmsManager.
            e.ObjectInstance = this.Manager;
        }

        //Raised after Delete operation occurs
        private void dataSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            // Check if the user has the rights
            if (e.Exception != null && e.Exception is SecurityException)
            {
                // A permission failure on delete is swallowed with no message, and the Delete
                // event is not raised. Other exceptions reach the lines below and are still
                // reported as a successful delete.
                e.ExceptionHandled = true;
                return;
            }

            this.OnDelete(new EventArgs());
            this.ShowMessage(global::Telerik.Cms.Resources.Messages.TemplateDeleted_Message, MessageMode.None);
        }

        #endregion dataSource Events

        //Raised after user delete template
        public event EventHandler Delete
        {
            add
            {
                this.onDelete += value;
            }

            remove
            {
                this.onDelete -= value;
            }
        }

        /// <summary>
        /// Occurs after  template is deleted
        /// </summary>
        /// <param name="e"></param>
        protected void OnDelete(EventArgs e)
        {
            if (this.onDelete != null)
                this.onDelete(this, e);
        }
        
        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView view = (GridView)sender;
            // This cast relies on DataKeyNames being "ID" and on the ID values being Guids.
            Guid templateId = (Guid)view.SelectedValue;

            //Select the choosen template
            if (this.parentEditor != null)
            {
                this.parentEditor.Select(templateId);
                this.parentEditor.TemplatesList.SelectTemplate(templateId);
            }
        }

        #endregion Overrides

        #region Inner classes

        private class DefaultListTemplate : ITemplate
        {
            private TemplatesGrid parent;

            public DefaultListTemplate( TemplatesGrid parent )
            {
                this.parent = parent;
            }

            /// <summary>
            /// Instantiates nothing. It exists only so listTemplate is never null when the .ascx is
            /// missing.
            /// </summary>
            public void InstantiateIn( System.Web.UI.Control container )
            {
            }
        }
        #endregion Inner classes
	}

    /// <summary>
    /// Class holding data about the event raised by CommandUserControl.
    /// </summary>
    public class TemplatesGridEventArgs : CommandEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandName">Name of the command</param>
        /// <param name="commandArgument">Command arguments</param>
        public TemplatesGridEventArgs ( string commandName, Object commandArgument ) : base (commandName, commandArgument)
        {
        }

		/// <summary>
		/// Gets or sets the selected template instance.
		/// </summary>
		public IPageTemplate SelectedTemplate
		{
			get 
			{
				return this.selectedTemplate;
			}
			set 
			{
				this.selectedTemplate = value;
			}
		}

        #region Private variables
        
        private IPageTemplate selectedTemplate;

        #endregion
    }
}
