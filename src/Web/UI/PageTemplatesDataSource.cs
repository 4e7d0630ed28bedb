/*
 * Lists and deletes page templates by reusing the pages data source and changing only its view.
 * PageTemplatesDataSource swaps in a PageTemplatesDataSourceView, so the events and properties it
 * inherits from PagesDataSource act on templates. The view's select reads a "field direction" sort
 * expression and asks the manager for one page of templates, reporting the total row count. Unlike
 * the pages view, it applies no workflow or search conditions and raises no Selected event. Delete
 * demands the EditTemplates right and removes the template. It then deletes the template's master
 * page file and its ".cs" file under ~/App_Master, but only when no remaining template uses the
 * same master.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.IO;

using Nolics.ORMapper.Base;

using Telerik.Cms;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Security;
using Telerik.FileManager;
using Telerik.Security.Permissions;
using Telerik.Workflow;

namespace Telerik.Cms.Web.UI
{
    [PersistChildren( false )]
    [ParseChildren( true )]
    public class PageTemplatesDataSource : PagesDataSource
    {
        /// <summary>
        /// The view is created on first access, not in the constructor. If the control is already
        /// tracking view state, the new view starts tracking at once so later changes to it are
        /// saved. Every inherited event and property goes through this property, which is what
        /// routes them to the template view.
        /// </summary>
        protected override PagesDataSourceView View
        {
            get
            {
                if ( view == null )
                {
                    view = new PageTemplatesDataSourceView( this, views[0] );
                    if ( this.IsTrackingViewState )
                    {
                        ( (IStateManager)view ).TrackViewState();
                    }
                }
                return view;
            }
        }
    }

    public class PageTemplatesDataSourceView : PagesDataSourceView
    {
        public PageTemplatesDataSourceView( PageTemplatesDataSource owner, string name )
            : base( owner, name )
        {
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
            // A sort expression from the bound control, such as a clicked column header, wins over
            // the SortExpr property.
            string sortExpr = !string.IsNullOrEmpty( arguments.SortExpression ) ? arguments.SortExpression : this.sortExpr;
            System.ComponentModel.ListSortDirection sortDir = System.ComponentModel.ListSortDirection.Ascending;

            if ( !string.IsNullOrEmpty( sortExpr ) )
            {
                string sDir = null;
                // For example, "Name DESC" gives field "Name" sorted descending. "Name" alone, or
                // "Name desc" (the comparison is case-sensitive), gives ascending. Unlike the
                // pages view, field names are not remapped.
                string[] sortBy = sortExpr.Split( ' ' );
                sortExpr = sortBy[0].Trim();
                if ( sortBy.Length > 1 )
                {
                    sDir = sortBy[1].Trim();
                }
                sortDir = sDir == "DESC" ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }

            // The start row and maximum rows go to the manager unchanged. resultCount is the total
            // before paging, and it is copied into TotalRowCount so a pager can work out the page
            // count.
            items = Manager.GetTemplates( arguments.StartRowIndex, arguments.MaximumRows, sortExpr, sortDir, out resultCount );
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

            // Each entry overwrites id, so with several keys the last one enumerated wins. The
            // value must be a Guid, and this cast runs outside the try block below.
            foreach ( DictionaryEntry entry in keys )
            {
                id = (Guid)entry.Value;
            }

            // template deletion
            if ( id != Guid.Empty )
            {
                try
                {
                    GlobalPermission permission = new GlobalPermission( Telerik.Cms.Security.GlobalRights.EditTemplates );
                    // A missing right makes Demand throw. The catch below turns that into a failed
                    // Deleted notification.
                    permission.Demand();
                    IPageTemplate template = Manager.GetTemplate( id );
                    // delete the master if nobody is using it (read before the template is gone)
                    string masterPage = template.MasterPage;
                    Manager.DeleteTemplate( template );

                    // Counting runs after the template is deleted, so the deleted template is not
                    // included. Zero means no other template refers to this master.
                    int sameMasterPages = 0;
                    // not using any master or default one
                    if ( !string.IsNullOrEmpty( masterPage ) )
                    {
                        // delete the asocciated master page , if nobody is using it
                        IList templates = Manager.GetTemplates();
                        foreach ( IPageTemplate item in templates )
                        {
                            if ( item.MasterPage == masterPage )
                            {
                                sameMasterPages++;
                            }
                        }
                    }
                    if ( !string.IsNullOrEmpty( masterPage ) && sameMasterPages == 0 )
                    {
                        FileManager.FileManager manager = new FileManager.FileManager();

                        // Server.MapPath needs a current HTTP context. Both the master file and
                        // the matching ".cs" code file are removed.
                        manager.DeleteFile( new FileInfo( System.Web.HttpContext.Current.Server.MapPath( "~/App_Master/" + masterPage ) ) );
                        manager.DeleteFile( new FileInfo( System.Web.HttpContext.Current.Server.MapPath( "~/App_Master/" + masterPage + ".cs" ) ) );
                    }

                    deleted = true;
                    statusEventArgs = new ObjectDataSourceStatusEventArgs( deleted, null, null );
                }
                catch ( Exception e )
                {
                    //we cannot do the deletion
                    statusEventArgs = new ObjectDataSourceStatusEventArgs( deleted, null, e );
                }

                // Deleted handlers can inspect Exception and set ExceptionHandled to stop the
                // rethrow below.
                OnDeleted( statusEventArgs );

                if ( statusEventArgs.Exception != null && !statusEventArgs.ExceptionHandled )
                {
                    throw statusEventArgs.Exception;
                }

                // Only a successful delete tells bound controls to reload their data.
                if ( deleted )
                {
                    OnDataSourceViewChanged( EventArgs.Empty );
                }
            }

            return -1; // the return value is no evaluated
        }
    }
}
