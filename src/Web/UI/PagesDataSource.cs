/*
 * Exposes CMS pages to data-bound controls through a single view named "DefaultView".
 * PagesDataSource holds no data itself: its events and properties forward to a PagesDataSourceView
 * created on first use. Its view state is a Pair of its own state and the view's. The view selects
 * one page of pages from a CmsManager, turning sort, workflow status and search settings into
 * query conditions. It raises a cancellable Selecting before the query and Selected after it.
 * Delete removes a whole page or one language version and reports through Deleted. The manager is
 * created once per view, and ObjectCreating handlers get the chance to supply it. PagesInTrayInfo
 * separately lists pages for an in-tray and records their total count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Globalization;

using Telerik.Cms;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;
using Telerik.Workflow;
using Telerik.Localization;
using Telerik.Localization.Configuration;
using Telerik.Web;

namespace Telerik.Cms.Web.UI
{
    [PersistChildren(false)]
    [ParseChildren(true)]
    public class PagesDataSource : DataSourceControl
    {	
		/// <summary>
		/// This field stays null until the View property first runs. SaveViewState and
		/// TrackViewState test the field, not the property, so they do not create a view just to
		/// save or track it.
		/// </summary>
		protected PagesDataSourceView view;
		/// <summary>
		/// This is the only view name. GetViewNames returns it and GetView accepts it.
		/// </summary>
		protected static readonly string[] views = new string[] { "DefaultView" };

		#region Events
		/// <summary>
		/// Adding or removing a handler on any of these events creates the view through View if it
		/// does not exist yet.
		/// </summary>
		[Category( "Data" )]
		public event PagesDataSourceObjectEventHandler ObjectCreating
		{
			add
			{
				View.ObjectCreating += value;
			}
			remove
			{
				View.ObjectCreating -= value;
			}
		}

		[Category( "Data" )]
		public event CancelEventHandler Selecting
		{
			add
			{
				View.Selecting += value;
			}
			remove
			{
				View.Selecting -= value;
			}
		}

		[Category( "Data" )]
		public event PagesDataSourceStatusEventHandler Selected
		{
			add
			{
				View.Selected += value;
			}
			remove
			{
				View.Selected -= value;
			}
		}

		public event ObjectDataSourceStatusEventHandler Deleted
		{
			add
			{
				View.Deleted += value;
			}
			remove
			{
				View.Deleted -= value;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// The property is virtual so a derived source, such as the template source, can supply its
		/// own view type. Tracking is started on a newly created view when the control already
		/// tracks, so changes made later are saved.
		/// </summary>
		protected virtual PagesDataSourceView View
        {
            get
            {
                if ( view == null )
                {
                    view = new PagesDataSourceView( this, views[0] );
                    if ( this.IsTrackingViewState )
                    {
                        ( (IStateManager)view ).TrackViewState();
                    }
                }
                return view;
            }
        }

		/// <summary>
		/// These property values live on the view and are saved through the view's state, not the
		/// control's.
		/// </summary>
		[DefaultValue( "" )]
		[Category( "Data" )]
		public string SearchField
		{
			get
			{
				return View.SearchField;
			}
			set
			{
				View.SearchField = value;
			}
		}

		[Category( "Data" )]
		[DefaultValue( "" )]
		public string FilterExpr
		{
			get
			{
				return View.FilterExpr;
			}
			set
			{
				View.FilterExpr = value;
			}
		}

		[DefaultValue( "" )]
		[Category( "Data" )]
		public string SortExpr
		{
			get
			{
				return View.SortExpr;
			}
			set
			{
				View.SortExpr = value;
			}
		}

		/// <summary>
		/// Setting this on the view also clears SearchField and FilterExpr, so assigning it after
		/// them discards them.
		/// </summary>
		[DefaultValue( ApprovalStatus.None )]
		[Category( "Data" )]
		public ApprovalStatus WorkflowStatus
		{
			get
			{
				return View.WorkflowStatus;
			}
			set
			{
				View.WorkflowStatus = value;
			}
		}
		#endregion

        public PagesDataSource()
        {

        }

		protected override DataSourceView GetView( string viewName )
        {
            // The && binds tighter than ||, so null throws, while an empty name or "DefaultView"
            // in any letter case is accepted. For example, "defaultview" returns the view and
            // "Other" throws.
            if ( viewName == null || viewName.Length != 0 && String.Compare( viewName, "DefaultView", StringComparison.OrdinalIgnoreCase ) != 0 )
            {
                throw new ArgumentException( "An invalid view was requested", "viewName" );
            }
            return View;
        }

		protected override ICollection GetViewNames()
        {
            return views;
        }

		/// <summary>
		/// A null state resets the base only. Otherwise First goes to the base, and a non-null
		/// Second is loaded into the view, creating the view if needed.
		/// </summary>
		protected override void LoadViewState( object savedState )
        {
            Pair myState = (Pair)savedState;
            if ( savedState == null )
            {
                base.LoadViewState( null );
                return;
            }
            base.LoadViewState( myState.First );
            if ( myState.Second != null )
            {
                ( (IStateManager)View ).LoadViewState( myState.Second );
            }
        }

		/// <summary>
		/// Second is filled only when a view already exists. Null is returned when there is nothing
		/// to save, so the page stores no state for this control.
		/// </summary>
		protected override object SaveViewState()
        {
            Pair myState = new Pair();
            myState.First = base.SaveViewState();
            if ( view != null )
            {
                myState.Second = ( (IStateManager)View ).SaveViewState();
            }
            if ( myState.First == null && myState.Second == null )
            {
                return null;
            }
            return myState;
        }

		/// <summary>
		/// A view created later starts tracking from the View getter. This call covers a view that
		/// already exists.
		/// </summary>
		protected override void TrackViewState()
        {
            base.TrackViewState();
            if ( view != null )
            {
                ( (IStateManager)view ).TrackViewState();
            }
        }

		/// <summary>
		/// Runs the view's select with empty arguments, so the manager gets start row 0 and maximum
		/// rows 0. Selecting and Selected are still raised.
		/// </summary>
		public IEnumerable Select()
        {
            return View.Select( DataSourceSelectArguments.Empty );
        }
	}


	/// <summary>
	/// Passed to ObjectCreating with a null instance. A handler may set ObjectInstance to supply
	/// the manager the view will use.
	/// </summary>
	public class PagesDataSourceEventArgs : EventArgs
	{
		private CmsManager _objectInstance;

		public PagesDataSourceEventArgs( CmsManager objectInstance )
		{
			_objectInstance = objectInstance;
		}

		public CmsManager ObjectInstance
		{
			get
			{
				return _objectInstance;
			}
			set
			{
				_objectInstance = value;
			}
		}
	}



	/// <summary>
	/// Passed to Selected. ReturnValue is the selected list and TotalItemsCount is the total number
	/// of matching rows before paging.
	/// </summary>
	public class PagesDataSourceStatusEventArgs : EventArgs
	{
		private Exception _exception;
		private bool _exceptionHandled;
		private object _returnValue;
		private int totalItemsCount;

		public PagesDataSourceStatusEventArgs( object returnValue )
			: this( returnValue, null )
		{

		}

		public PagesDataSourceStatusEventArgs( object returnValue, Exception exception )
		{
			_returnValue = returnValue;
			_exception = exception;
		}

		public Exception Exception
		{
			get
			{
				return _exception;
			}
		}

		public bool ExceptionHandled
		{
			get
			{
				return _exceptionHandled;
			}
			set
			{
				_exceptionHandled = value;
			}
		}

		public int TotalItemsCount
		{
			get { return totalItemsCount; }
			set { totalItemsCount = value; }
		}

		public object ReturnValue
		{
			get
			{
				return _returnValue;
			}
		}
	}

	/// <summary>
	/// Holds the search field, filter, sort expression and workflow status, and saves them as a
	/// four-element array through IStateManager. It also runs select and delete against a cached
	/// CmsManager.
	/// </summary>
	public class PagesDataSourceView : DataSourceView, IStateManager
	{
		#region Events
		// events
		private static readonly object EventObjectCreating = new object();
		/// <summary>
		/// Each event has its own key object in the Events list, so handlers of different events
		/// are never mixed.
		/// </summary>
		private static readonly object EventSelecting = new object();
		private static readonly object DeletedEvent = new object();
		private static readonly object EventSelected = new object();
		#endregion

		protected PagesDataSource owner;
		protected string searchField;
		protected string filterExpr;
		protected string sortExpr;
		private ApprovalStatus workflowStatus;

		#region Methods
		protected virtual void OnObjectCreating( PagesDataSourceEventArgs e )
		{
			PagesDataSourceObjectEventHandler handler = Events[EventObjectCreating] as PagesDataSourceObjectEventHandler;
			if ( handler != null )
			{
				handler( this, e );
			}
		}

		/// <summary>
		/// Called before the data controls starts selecting the data.
		/// </summary>
		/// <param name="e"/>
		protected virtual void OnSelecting( CancelEventArgs e )
		{
			CancelEventHandler handler = Events[EventSelecting] as CancelEventHandler;
			if ( handler != null )
			{
				handler( this, e );
			}
		}

		/// <summary>
		/// Called when the data controls selects the data.
		/// </summary>
		/// <param name="e"/>
		protected virtual void OnSelected( PagesDataSourceStatusEventArgs e )
		{
			PagesDataSourceStatusEventHandler handler = Events[EventSelected] as PagesDataSourceStatusEventHandler;
			if ( handler != null )
			{
				handler( this, e );
			}
		}

		/// <summary>
		/// Adds an event handler which is called before the data controls starts selecting the data.
		/// </summary>
		/// <param name="handler"/>
		public event CancelEventHandler Selecting
		{
			add
			{
				Events.AddHandler( EventSelecting, value );
			}
			remove
			{
				Events.RemoveHandler( EventSelecting, value );
			}
		}

		/// <summary>
		/// Adds an event handler which is called when the data controls selects the data.
		/// </summary>
		/// <param name="handler"/>
		public event PagesDataSourceStatusEventHandler Selected
		{
			add
			{
				Events.AddHandler( EventSelected, value );
			}
			remove
			{
				Events.RemoveHandler( EventSelected, value );
			}
		}

		/// <summary>
		/// Called after the data controls delets the data.
		/// </summary>
		/// <param name="e"/>
		protected virtual void OnDeleted( ObjectDataSourceStatusEventArgs e )
		{
			if ( Events != null )
			{
				ObjectDataSourceStatusEventHandler handler = (ObjectDataSourceStatusEventHandler)Events[DeletedEvent];
				if ( handler != null )
				{
					handler( this, e );
				}
			}
		}

		public event PagesDataSourceObjectEventHandler ObjectCreating
		{
			add
			{
				Events.AddHandler( EventObjectCreating, value );
			}
			remove
			{
				Events.RemoveHandler( EventObjectCreating, value );
			}
		}

		/// <summary>
		/// Adds an event which is called after a delete operation.
		/// </summary>
		/// <param name="handler">The delegate that represents the method event handler to add.</param>
		public event ObjectDataSourceStatusEventHandler Deleted
		{
			add
			{
				Events.AddHandler( DeletedEvent, value );
			}
			remove
			{
				Events.RemoveHandler( DeletedEvent, value );
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Only delete, sort, paging and total row count are supported. Insert and update report
		/// false, so bound controls do not offer them.
		/// </summary>
		public override bool CanInsert
		{
			get
			{
				return false;
			}
		}

		public override bool CanUpdate
		{
			get
			{
				return false;
			}
		}

		public override bool CanDelete
		{
			get
			{
				return true;
			}
		}

		public override bool CanRetrieveTotalRowCount
		{
			get
			{
				return true;
			}
		}

		public override bool CanSort
		{
			get
			{
				return true;
			}
		}

		public override bool CanPage
		{
			get
			{
				return true;
			}
		}

		public string SearchField
		{
			get
			{
				return searchField;
			}
			set
			{
				searchField = value;
			}
		}

		public string FilterExpr
		{
			get
			{
				return filterExpr;
			}
			set
			{
				filterExpr = value;
			}
		}

		public string SortExpr
		{
			get
			{
				return sortExpr;
			}
			set
			{
				sortExpr = value;
			}
		}

		public ApprovalStatus WorkflowStatus
		{
			get
			{
				return workflowStatus;
			}
			set
			{
				workflowStatus = value;
				// Changing the status clears the search settings, so a filter chosen for one
				// status is not applied to another.
				filterExpr = null;
				searchField = null;
			}
		}
		#endregion

		public PagesDataSourceView( PagesDataSource owner, string name )
			: base( owner, name )
		{
			this.owner = owner;
		}
		/// <summary>
		/// Tracking only sets this flag, which IsTrackingViewState reports. SaveViewState does not
		/// check it.
		/// </summary>
		private bool _tracking;

		bool IStateManager.IsTrackingViewState
		{
			get
			{
				return _tracking;
			}
		}
		void IStateManager.LoadViewState( object savedState )
		{
			LoadViewState( savedState );
		}
		object IStateManager.SaveViewState()
		{
			return SaveViewState();
		}
		void IStateManager.TrackViewState()
		{
			TrackViewState();
		}
		protected virtual void LoadViewState( object savedState )
		{
			if ( savedState != null )
			{
				// The order must match SaveViewState: searchField, filterExpr, sortExpr, then
				// workflowStatus.
				object[] state = (object[])savedState;
				this.searchField = (string)state[0];
				this.filterExpr = (string)state[1];
				this.sortExpr = (string)state[2];
				this.workflowStatus = (ApprovalStatus)state[3];
			}
		}

		protected virtual object SaveViewState()
		{
			object[] state = new object[] { 
				 this.searchField,
				 this.filterExpr,
				 this.sortExpr,
				 this.workflowStatus
			};
			return state;
		}

		protected virtual void TrackViewState()
		{
			_tracking = true;
		}

		protected override IEnumerable ExecuteSelect( DataSourceSelectArguments arguments )
		{
			CancelEventArgs cancelArgs = new CancelEventArgs();
			OnSelecting( cancelArgs );
			if ( cancelArgs.Cancel )
			{
				return null;
			}
			IList items = null;
			int resultCount = 0;
			// The bound control's sort expression wins over the SortExpr property. A direction
			// counts as descending only when it is exactly "DESC".
			string sortExpr = !string.IsNullOrEmpty( arguments.SortExpression ) ? arguments.SortExpression : this.sortExpr;
			System.ComponentModel.ListSortDirection sortDir = System.ComponentModel.ListSortDirection.Ascending;
			if ( !string.IsNullOrEmpty( sortExpr ) )
			{
				string sDir = null;
				string[] sortBy = sortExpr.Split( ' ' );
				sortExpr = sortBy[0].Trim();
				if ( sortBy.Length > 1 )
				{
					sDir = sortBy[1].Trim();
				}
				sortDir = sDir == "DESC" ? ListSortDirection.Descending : ListSortDirection.Ascending;
				// Column names are mapped to stored fields: "Modifier" becomes "LastModifier" and
				// "Name" becomes "MenuName". Other names pass through unchanged. For example,
				// "Name DESC" sorts by MenuName descending.
				if ( sortExpr.Equals( "Modifier" ) )
				{
					sortExpr = "LastModifier";
				}
				else if ( sortExpr.Equals( "Name" ) )
				{
					sortExpr = "MenuName";
				}
			}
			List<CmsQueryCondition> conditions = new List<CmsQueryCondition>();

			// A status whose value is 0 adds no condition, so pages of every status are returned.
			if ( WorkflowStatus != 0 )
				conditions.Add( new CmsQueryCondition( "WorkflowStatus", Nolics.ORMapper.Base.QueryCondition.Equal, WorkflowStatus ) );

			// A search is applied only when both the field and the filter text are set.
			if ( !string.IsNullOrEmpty( searchField ) && !string.IsNullOrEmpty( filterExpr ) )
			{

				// "Url" is not matched with LIKE. Instead, the URL is resolved to a single page
				// ID.
				if ( searchField == "Url" )
				{
					Nolics.ORMapper.Base.DataConnection.InitWebRequest();
					Guid pageID = Guid.Empty;
					string url = filterExpr.Trim();
					// need to convert prepared urls to absolutes
					string absoluteUrl = UrlPath.ResolveAbsoluteUrl( url );
					// UriBuilder splits the absolute URL so only its path is kept. The query
					// string is added back only for the language lookup below.
					System.UriBuilder builder = new UriBuilder( absoluteUrl );
					url = builder.Path;
					if ( LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None )
					{
						CultureInfo ci = null;
						// When a language is found in the URL, a LangID condition on that
						// culture's LCID is added. No language means no language condition.
						url = UrlHelper.UnresolveLanguageUrl( url + builder.Query, out ci );
						if ( ci != null )
						{
							if ( ci.Equals( LocalizationManager.DefaultCulture ) )
							{
								// always use invariant culture in database for default culture, cause there may be no strings for the default culture in the database if the web
								// application was never opened using the default culture
								ci = CultureInfo.InvariantCulture;
							}
							conditions.Add( new CmsQueryCondition( "LangID", Nolics.ORMapper.Base.QueryCondition.Equal, ci.LCID ) );
						}
					}
					// by default cms urls are stored lowercase
					ICmsUrlContext context = CmsSiteMap.Provider.GetUrlContext( url.ToLower(), false );
					// if we have an invariant, execute reverse url->pageid operation
					if ( context != null )
					{
						pageID = context.PageID;
					}
					// if we didn't find a valid page, still filter the query for a non-null guid. this will return no items for the page query
					conditions.Add( new CmsQueryCondition( "ID", Nolics.ORMapper.Base.QueryCondition.Equal, pageID ) );
				}
				else
				{
					// Any other field is matched with LIKE on the filter text wrapped in %. For
					// example, SearchField "MenuName" with filter "news" matches any menu name
					// containing "news". Any % or _ in the filter text also act as wildcards.
					conditions.Add( new CmsQueryCondition( searchField, Nolics.ORMapper.Base.QueryCondition.Like, "%" + filterExpr + "%" ) );
				}
			}

			// All conditions go to the manager together. resultCount receives the total number of
			// matches before paging.
			items = Manager.GetPages( arguments.StartRowIndex, arguments.MaximumRows, sortExpr, sortDir, conditions, out resultCount );
			PagesDataSourceStatusEventArgs e = new PagesDataSourceStatusEventArgs( items );
			e.TotalItemsCount = resultCount;
			// Selected handlers see the list and the total before they are returned to the bound
			// control.
			OnSelected( e );
			arguments.TotalRowCount = resultCount;
			return items;
		}

		protected override int ExecuteDelete( IDictionary keys, IDictionary oldValues )
		{
			if ( !CanDelete )
			{
				throw new NotSupportedException( "Delete operation not supported." );
			}
			bool deleted = false;

			ObjectDataSourceStatusEventArgs statusEventArgs;

			Guid id = Guid.Empty;
			// If keys has no "LangID" entry, the invariant culture's LCID is used.
			int langId = CultureInfo.InvariantCulture.LCID;

			// Keys are matched by the names "ID" and "LangID", and any other key is ignored. "ID"
			// must hold a Guid and "LangID" an int.
			foreach ( DictionaryEntry entry in keys )
			{
				if ( entry.Key.Equals( "ID" ) )
				{
					id = (Guid)entry.Value;
				}
				else if ( entry.Key.Equals( "LangID" ) )
				{
					langId = (int)entry.Value;
				}
			}
			// page deletion
			if ( id != Guid.Empty )
			{
				try
				{
					ICmsPage page = (ICmsPage)Manager.GetPage( id );
					PagePermission permission = new PagePermission( page, Telerik.Security.Permissions.CrudRights.Delete );
					// Demands the Delete right on this page. A failure is caught below and
					// reported through Deleted.
					permission.Demand();
					IPageContent content = null;
					// A page with a single language version, or with localization off,
					// is always deleted as a whole page. Of a page with several, only the
					// version of the language id is deleted; when it has none, nothing is.
					bool versions = LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None && page.LanguageVersions.Count > 1;
					if ( versions )
					{
						foreach ( IPageContent c in page.LanguageVersions.Values )
						{
							if ( langId == c.LangID )
							{
								content = c;
								break;
							}
						}
					}
					if ( content != null )
					{
						page.DeleteLanguageVersion( content );
					}
					else if ( !versions )
					{
						Manager.DeletePage( page );
					}
					// For example, with English and German versions and langId for German, only
					// German is removed and deleted is true. With langId for French, nothing is
					// removed, deleted is false, and no change is signalled. A single-version page
					// is removed whole and deleted is true.
					deleted = content != null || !versions;
					statusEventArgs = new ObjectDataSourceStatusEventArgs( deleted, null, null );
				}
				catch ( Exception e )
				{
					//we cannot do the deletion
					statusEventArgs = new ObjectDataSourceStatusEventArgs( deleted, null, e );
				}

				// Handlers can set ExceptionHandled to keep the failure from being rethrown.
				OnDeleted( statusEventArgs );

				if ( statusEventArgs.Exception != null && !statusEventArgs.ExceptionHandled )
				{
					throw statusEventArgs.Exception;
				}

				if ( deleted )
				{
					// Tells bound controls to fetch their data again after a real deletion.
					OnDataSourceViewChanged( EventArgs.Empty );
				}
			}

			return -1; // the return value is no evaluated
		}

		/// <summary>
		/// The manager is cached for the life of the view. It is set by the Manager getter or its
		/// setter.
		/// </summary>
		private CmsManager manager;

		/// <summary>
		/// A public entry point so the owner's Select can run the protected ExecuteSelect with its
		/// events.
		/// </summary>
		public IEnumerable Select( DataSourceSelectArguments args )
		{
			return ExecuteSelect( args );
		}

		public CmsManager Manager
		{
			get
			{
				if ( manager == null )
				{
					// ObjectCreating fires only on the first access to Manager. A handler's
					// ObjectInstance is used if set, and otherwise a new CmsManager is created.
					// The setter replaces the manager without raising the event.
					PagesDataSourceEventArgs e = new PagesDataSourceEventArgs( null );
					OnObjectCreating( e );
					if ( e.ObjectInstance == null )
					{
						manager = new CmsManager();
					}
					else
					{
						manager = e.ObjectInstance;
					}
				}
				return manager;
			}
			set
			{
				manager = value;
			}
		}

	}


	/// <summary>
	/// In Tray info. class for Pages
	/// </summary>
	public class PagesInTrayInfo : InTrayInfo
	{
		/// <summary>
		/// This field is filled through the out argument in GetItems and stays 0 until GetItems has
		/// run.
		/// </summary>
		private int allCount;

		/// <summary>
		/// Instantiates an empty PageInTrayInfo class
		/// </summary>
		public PagesInTrayInfo()
            : base( null )
		{
			
		}

		/// <summary>
		/// Creates an instances of a PageInTrayInfo class
		/// </summary>
		/// <param name="title"></param>
		public PagesInTrayInfo( string title )
			: base( null, title )
		{

		}

		/// <summary>
		/// Creates an instances of a PageInTrayInfo class
		/// </summary>
		/// <param name="title"></param>
		/// <param name="subtitle"></param>
		public PagesInTrayInfo( string title, string subtitle )
			: base( null, title, subtitle )
		{

		}

		/// <summary>
		/// Number of all In Tray items
		/// </summary>
		public override int AllCount
		{
			get 
			{
				return allCount; 
			}
		}

		/// <summary>
		/// Gets a collecion of In Tray items
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		public override ICollection GetItems( int count )
		{
			CmsManager manager = new CmsManager();
			// Each call creates a new manager and reads the first count pages, ordered by the base
			// SortBy and SortDirection. allCount receives the total, so AllCount reflects the most
			// recent call.
			return manager.GetPages( 0, count, base.SortBy, base.SortDirection, out allCount );
		}
	}
}
