/*
 * Builds the administration main menu as a flat table whose rows are linked through ID and
 * ParentID and filtered by the current user's global rights and by module and service permissions.
 * Top items use IDs 1 to 6 with a null parent. Child IDs come from fixed ranges: 200 upward under
 * Pages, 300 upward under Modules and 500 upward under the administration item. Every URL is
 * prefixed with the admin root and passed through UrlHelper.ResolveLanguageUrl, and the table is
 * returned as a DataView.
 */
namespace Telerik.Cms.Web.UI
{
    using System.Collections;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using Telerik.Cms.Resources;
    using Telerik.Cms.Security;
    using Telerik.Cms.Web.UI;
    using Telerik.Framework;

    public class MainMenuSourceView : DataSourceView
    {
        public const string AdminRoot = "~/Sitefinity/Admin/";
        public static string DefaultViewName = "MainMenuView";

        #region Ctors

        /// <summary>
        /// The name argument is ignored; the view always registers under DefaultViewName.
        /// </summary>
        public MainMenuSourceView(IDataSource owner, string name)
            : base(owner, DefaultViewName)
        {
        }

        #endregion

        #region Methods

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            int id = 0;
            // The parameterless CheckDemand tests ManageUsers, the right this object was built
            // with; the later calls pass the right to test explicitly.
            GlobalPermission globalPermissions = new GlobalPermission(GlobalRights.ManageUsers);
            bool canManageUsers = globalPermissions.CheckDemand();
            bool canManagePermissions = globalPermissions.CheckDemand(GlobalRights.ManagePermissions);
            bool canManageTemplates = globalPermissions.CheckDemand(GlobalRights.EditTemplates);
            int cnt = 0;
            DataRow moduleRow = null;
            DataTable table = new DataTable();

            // ParentID is null for top items and otherwise holds the ID of the top item the row
            // belongs under.
            table.Columns.Add(new DataColumn("ID", typeof(int)));
            table.Columns.Add(new DataColumn("ParentID", typeof(int)));
            table.Columns.Add(new DataColumn("Text", typeof(string)));
            table.Columns.Add(new DataColumn("NavigateUrl", typeof(string)));
            table.Columns.Add(new DataColumn("Value", typeof(string)));
            DataRowCollection rows = table.Rows;

            {
                // The mnu_dashboard and mnu_pages items are added for every user with fixed IDs 1
                // and 2.
                rows.Add(new object[] { 1, null, Messages.L0000, this.ResolveUrl("Default.aspx"), "mnu_dashboard" });
            }

            {
                rows.Add(new object[] { 2, null, Messages.L0001, this.ResolveUrl("Pages.aspx"), "mnu_pages" });
            }

            // Children of Pages use ParentID 2 and start at 200: the sitemap entry always gets
            // 200, and templates gets 201 only for users who may edit templates.
            id = 200;
            table.Rows.Add(new object[] { id++, 2, Messages.L0013, this.ResolveUrl("Pages.aspx"), "mnu_pages_sitemap" });

            if (canManageTemplates)
            {
                table.Rows.Add(new object[] { id++, 2, Messages.L0012, this.ResolveUrl("Templates.aspx"), "mnu_pages_templates" });
            }

            if (ModuleManager.WebModules.Count > 0)
            {
                bool isModuleAllowed = false;
                // The loop stops at the first web module that passes the minimal permission check,
                // because one such module is enough for the Modules item to appear.
                foreach (IWebModule mod in ModuleManager.WebModules.Values)
                {
                    if (Util.CheckMinimalPermissions(mod))
                    {
                        isModuleAllowed = true;
                        break;                        
                    }
                }

                if (isModuleAllowed)
                {
                    // The row is kept so it can be removed later if no module child is added under
                    // it.
                    moduleRow = rows.Add(new object[] { 3, null, Messages.L0002, this.ResolveUrl("Modules.aspx"), "mnu_modules" });
                }
            }

            if(globalPermissions.CheckDemand(GlobalRights.ManageFiles))
            {
                rows.Add(new object[] { 4, null, Messages.L0003, this.ResolveUrl("Files.aspx"), "mnu_files" });
            }

            bool isServiceAllowed = false;
            // The same first-match search over service modules decides whether the administration
            // item appears and links to Services.
            foreach (IWebModule item in ServiceHost.GetServiceModules())
            {
                if (Util.CheckMinimalServicePermissions(new ServicesPermissions(item.GetType())))
                {
                    isServiceAllowed = true;
                    break;                    
                }
            }

            // The administration item (ID 5) appears if any of the three rights holds. It links to
            // the first page the user may open, trying Services, then Permissions, then Users, and
            // its children start at 500 in each branch.
            if (canManageUsers || canManagePermissions || isServiceAllowed)
            {
                if (isServiceAllowed)
                {
                    rows.Add(new object[] { 5, null, Messages.L0004, ResolveUrl("CmsAdmin/Services.aspx"), "mnu_admin" });
                    id = 500;
                    table.Rows.Add(new object[] { id++, 5, Messages.Services, ResolveUrl("CmsAdmin/Services.aspx"), "mnu_admin_services" });
                }
                else if(canManagePermissions)
                {
                    rows.Add(new object[] { 5, null, Messages.L0004, ResolveUrl("CmsAdmin/Permissions.aspx"), "mnu_admin" });
                    id = 500;
                }
                else
                {
                    rows.Add(new object[] { 5, null, Messages.L0004, ResolveUrl("CmsAdmin/Users.aspx"), "mnu_admin" });
                    id = 500;
                }

                if (canManageUsers)
                {
                    table.Rows.Add(new object[] { id++, 5, Messages.L0007, ResolveUrl("CmsAdmin/Users.aspx"), "mnu_admin_users" });
                }
                if (canManagePermissions)
                {
                    table.Rows.Add(new object[] { id++, 5, Messages.L0009, ResolveUrl("CmsAdmin/Permissions.aspx"), "mnu_admin_permissions" });
                }

                // The tools entry depends only on registered tools existing, but it can appear
                // only inside this block.
                if (ToolsManager.Tools.Count > 0)
                {
                    table.Rows.Add(new object[] { id++, 5, Messages.Menu_Tools, ResolveUrl("CmsAdmin/Tools.aspx"), "mnu_admin_tools" });
                }
            }

            // mnu_live is added for every user.
            rows.Add(new object[] { 6, null, Messages.L0005, this.ResolveUrl("Live.aspx"), "mnu_live" });

            {
                // Module children use ParentID 3 and take IDs from 300 upward, one for each module
                // passing the permission check; cnt counts them.
                id = 300;
                foreach (IWebModule mod in ModuleManager.WebModules.Values)
                {
                    if (Util.CheckMinimalPermissions(mod))
                    {
                        // For example, a module named Blogs yields the value mnu_modules_Blogs and
                        // a URL ending in Modules.aspx?module=Blogs.
                        table.Rows.Add(new object[] { id++, 3, mod.Title, ResolveUrl("Modules.aspx?module=" + mod.Name), "mnu_modules_" + mod.Name });
                        cnt++;
                    }
                }
                // A Modules item with no children is removed so it does not show up empty.
                if (moduleRow != null && cnt == 0)
                    table.Rows.Remove(moduleRow);

                // AcceptChanges commits the added and removed rows, leaving every row in the
                // Unchanged state.
                table.AcceptChanges();
            }

            // No sort is set, so rows keep insertion order; the page children 200 and 201 come
            // before the Modules row 3, and nesting is expressed only through ParentID.
            return new DataView(table);
        }

        /// <summary>
        /// ExecuteSelect never reads its arguments, so passing null is accepted here.
        /// </summary>
        internal IEnumerable GetData()
        {
            return this.ExecuteSelect(null);
        }

        private string ResolveUrl(string url)
        {
            // Null or empty URLs are returned unchanged. Otherwise Pages.aspx, for example,
            // becomes ~/Sitefinity/Admin/Pages.aspx before UrlHelper.ResolveLanguageUrl processes
            // it.
            if (!string.IsNullOrEmpty(url))
            {
                url = AdminRoot + url;
                url = UrlHelper.ResolveLanguageUrl(url);
            }
            return url;
        }

        #endregion
    }
}
