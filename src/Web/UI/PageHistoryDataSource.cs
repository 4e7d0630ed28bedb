/*
 * Single-view data source that feeds the history grid with one page's versions, one page of rows
 * at a time. The control exposes a single, lazily created PageHistoryDataSourceView. On each
 * select the view raises ObjectCreating to obtain the page, asks it for the requested slice of
 * history, and reports the total row count for paging.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI.WebControls;

using Telerik.Localization;
using Telerik.Cms;

namespace Telerik.Cms.Web.UI
{
    // Data source control that supplies the version history of a page.
    [
    ParseChildren(true),
    PersistChildren(false)
    ]
    public class PageHistoryDataSource : System.Web.UI.DataSourceControl
    {
        /// <summary>
        /// The only view name; GetView and GetViewNames both rely on it.
        /// </summary>
        protected static readonly string[] views = new string[] { "DefaultView" };

        protected PageHistoryDataSourceView view;

        [Category("Data")]
        public event ObjectDataSourceObjectEventHandler ObjectCreating
        {
            // Handlers are forwarded to the view, so subscribing creates the view.
            add { this.View.ObjectCreating += value; }
            remove { this.View.ObjectCreating -= value; }
        }
        /// <summary>
        /// Created on first use. If the owner is already tracking view state, the new view starts
        /// tracking too, so its later state changes are kept.
        /// </summary>
        protected PageHistoryDataSourceView View
        {
            get
            {
                if (this.view == null)
                {
                    this.view = new PageHistoryDataSourceView(this, views[0]);
                    if (this.IsTrackingViewState)
                    {
                        ((IStateManager)this.view).TrackViewState();
                    }
                }
                return this.view;
            }
        }

        // IDataSource methods
        protected override DataSourceView GetView(string viewName)
        {
            // Null throws, while an empty name or "DefaultView" in any letter case returns the
            // single view; every other name throws ArgumentException.
            if ((viewName == null) || (((viewName.Length != 0) && (string.Compare(viewName, "DefaultView", StringComparison.OrdinalIgnoreCase) != 0))))
                throw new ArgumentException("An invalid view was requested", "viewName");

            return this.View;
        }

        protected override ICollection GetViewNames()
        {
            return PageHistoryDataSource.views;
        }

        public IEnumerable Select()
        {
            return this.View.Select(DataSourceSelectArguments.Empty);
        }
    }

    public class PageHistoryDataSourceView : DataSourceView
    {
        public event ObjectDataSourceObjectEventHandler ObjectCreating
        {
            add { this.Events.AddHandler(PageHistoryDataSourceView.EventObjectCreating, value); }
            remove { this.Events.RemoveHandler(PageHistoryDataSourceView.EventObjectCreating, value); }
        }

        protected virtual void OnObjectCreating(ObjectDataSourceEventArgs e)
        {
            ObjectDataSourceObjectEventHandler handler = this.Events[PageHistoryDataSourceView.EventObjectCreating] as ObjectDataSourceObjectEventHandler;

            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// When no handler supplies an IPage, the result is an empty list and TotalRowCount is left
        /// unset. Otherwise the arguments give the slice: StartRowIndex 20 with MaximumRows 10 asks
        /// for the third page of ten versions.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            ObjectDataSourceEventArgs args = new ObjectDataSourceEventArgs(null);
            this.OnObjectCreating(args);

            IPage page = args.ObjectInstance as IPage;
            IEnumerable data;
            if (page == null)
            {
                data = new ArrayList();
            }
            else
            {
                int totalCount = 0;
                data = page.GetHistory(arguments.StartRowIndex, arguments.MaximumRows, out totalCount);
                arguments.TotalRowCount = totalCount;
			}
            return data;
        }
        public IEnumerable Select(DataSourceSelectArguments args)
        {
            return this.ExecuteSelect(args);
        }

        /// <summary>
        /// Returning true makes bound grids pass start index and row count, so paging is done by
        /// GetHistory rather than in memory.
        /// </summary>
        public override bool CanPage { get { return true; } }
        public PageHistoryDataSourceView(PageHistoryDataSource owner, string name)
            : base(owner, name)
        {
        }
        /// <summary>
        /// Key under which ObjectCreating handlers are stored in the Events list.
        /// </summary>
        private static readonly object EventObjectCreating = new object();
        
    }
}
