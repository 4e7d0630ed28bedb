/*
 * Supplies the global dashboard's widgets through one shared instance. DashboardSettings lists the
 * toggle keys with their display titles, filtered by permission. DashboardItems builds one item
 * per enabled widget: latest changes, last modified pages and new users. Each widget is on or off
 * by its stored global flag, which falls back to the configured visibility, and loads its stored
 * row count, five by default. Each item's Saved handler reloads its data with the newly chosen row
 * count. Page permission always passes in this code, while the new-users entries need the global
 * ManageUsers right.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using Nolics.ORMapper.Base;
using Telerik.Cms;
using Telerik.Cms.Security;
using Telerik.Cms.Web.UI.Personalization;
using Telerik.Framework.Web;
using Telerik.Personalization;
using Telerik.Personalization.Configuration;
using Telerik.Utilities;

namespace Telerik.Cms.Web.UI.Personalization
{
    public class GlobalDashboardItems : IPersonalizedDashboard
    {
        /// <summary>
        /// Created once when the type is initialized; the class has no instance fields, so all
        /// callers share it.
        /// </summary>
        private static readonly GlobalDashboardItems _instance = new GlobalDashboardItems();

        public static IPersonalizedDashboard Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Always true, so page-related widgets depend only on their settings.
        /// </summary>
        private static bool HasPagePermission
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A new permission is checked on each read, so the result follows the current user.
        /// </summary>
        private static bool HasUserPermission
        {
            get
            {
                GlobalPermission permission
                    = new GlobalPermission(GlobalRights.ManageUsers);
                return permission.CheckDemand();
            }
        }


        #region IPersonalizedDashboard Members

        /// <summary>
        /// Keys match the setting keys used in DashboardItems, and values are localized titles;
        /// "showMyLatestChanges" is always listed.
        /// </summary>
        public IDictionary<string, string> DashboardSettings
        {
            get
            {
                Dictionary<string, string> results = new Dictionary<string, string>();
                results.Add("showMyLatestChanges", Cms.Resources.Messages.MyLatestChanges);

                if (HasPagePermission)
                    results.Add("showLastModifiedPages", Cms.Resources.Messages.LastModifiedPages);

                if (HasUserPermission)
                    results.Add("showNewUsers", Cms.Resources.Messages.NewUsers);

                return results;
            }
        }

        public IList<IPersonalizedDashboardItem> DashboardItems
        {
            get
            {
                using (CodeBenchmark.Start())
                {
                    List<IPersonalizedDashboardItem> items = new List<IPersonalizedDashboardItem>();

                    // The stored flag for the key wins; when none is stored, the configured
                    // visibility of the same key is used.
                    if (PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showMyLatestChanges", ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showMyLatestChanges")))
                    {
                        PersonalizedDashboardItem item = new PersonalizedDashboardItem();
                        item.Title = Resources.Messages.MyLatestChanges;
                        item.CloseSettingKey = "showMyLatestChanges";
                        item.RowPerPageSettingKey = "latestChangesRowPerPage";
                        item.TemplatePath = "~/Sitefinity/Admin/ControlTemplates/Personalization/MyLatestChanges.ascx";
                        // Five rows are shown until a row count has been stored under this key.
                        int rowPerPage = PersonalizationManager.DefaultInstance.GetGlobalValue<int>("latestChangesRowPerPage", 5);
                        item.DataSource = this.GetRecentChanges(rowPerPage);
                        // When the item's settings are saved, its data is reloaded with the new
                        // row count, so the change shows without rebuilding the item list.
                        item.Saved += delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e)
                        {
                            ((PersonalizedDashboardItem)sender).DataSource = this.GetRecentChanges(e.RowPerPage);
                        };
                        items.Add(item);
                    }

                    if (HasPagePermission && PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showLastModifiedPages", ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showLastModifiedPages")))
                    {
                        PersonalizedDashboardItem item = new PersonalizedDashboardItem();
                        item.Title = Cms.Resources.Messages.LastModifiedPages;
                        item.CloseSettingKey = "showLastModifiedPages";
                        item.RowPerPageSettingKey = "modifiedPagesRowPerPage";
                        item.TemplatePath = "~/Sitefinity/Admin/ControlTemplates/Personalization/ModifiedPage.ascx";
                        int rowPerPage = PersonalizationManager.DefaultInstance.GetGlobalValue<int>("modifiedPagesRowPerPage", 5);
                        item.DataSource = this.GetRecentPages(rowPerPage);
                        item.Saved += delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e)
                        {
                            ((PersonalizedDashboardItem)sender).DataSource = this.GetRecentPages(e.RowPerPage);
                        };
                        items.Add(item);
                    }

                    // Shown only to users with the ManageUsers right, and only if its flag is on.
                    if (HasUserPermission && PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showNewUsers", ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showNewUsers")))
                    {
                        PersonalizedDashboardItem item = new PersonalizedDashboardItem();
                        item.Title = Cms.Resources.Messages.NewUsers;
                        item.CloseSettingKey = "showNewUsers";
                        item.RowPerPageSettingKey = "newUsersRowPerPage";
                        item.TemplatePath = "~/Sitefinity/Admin/ControlTemplates/Personalization/NewUser.ascx";
                        int rowPerPage = PersonalizationManager.DefaultInstance.GetGlobalValue<int>("newUsersRowPerPage", 5);
                        item.DataSource = this.GetNewUsers(rowPerPage);
                        item.Saved += delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e)
                        {
                            ((PersonalizedDashboardItem)sender).DataSource = this.GetNewUsers(e.RowPerPage);
                        };
                        items.Add(item);
                    }

                    return items;
                }
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Merges the current user's recently modified pages with the recent items from each web
        /// module that implements IPersonalizationRecentItemProvider, then sorts newest first and
        /// keeps at most rowPerPage. For example, with rowPerPage 5, three pages and four module
        /// items give seven sorted items, of which the first five are returned.
        /// </summary>
        private IList<PersonalizationRecentItem> GetRecentChanges(int rowPerPage)
        {
            List<PersonalizationRecentItem> result = new List<PersonalizationRecentItem>();

            if (HasPagePermission)
            {
                string userName = HttpContext.Current.User.Identity.Name;
                // The newest rowPerPage pages the user modified.
                IList pages = this.GetRecentPages(rowPerPage, true);
                List<CmsPageInfo> currentUserPages = new List<CmsPageInfo>();

                if (pages != null && pages.Count > 0)
                {
                    for (int i = 0; i < pages.Count; i++)
                    {
                        CmsPageInfo page = (CmsPageInfo)pages[i];

                        if (string.Compare(page.Modifier, userName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            currentUserPages.Add(page);

                            // The index compares against a position in the query result, not the
                            // count of matches; the query returns at most rowPerPage rows anyway.
                            if (i == rowPerPage - 1)
                                break;
                        }
                    }
                }

                if (currentUserPages.Count > 0)
                {
                    result.AddRange(currentUserPages.ConvertAll<PersonalizationRecentItem>(delegate(CmsPageInfo page)
                    {
                        PersonalizationRecentItem item = new PersonalizationRecentItem();
                        item.Type = "Page";
                        item.Title = page.Name;
                        item.LastModified = page.DateModified;
                        // The link opens the pages screen with this page's ID in the select
                        // parameter.
                        item.Url = string.Format("~/Sitefinity/Admin/Pages.aspx?select={0}", page.ID);
                        return item;
                    }));
                }

            }

            foreach (Telerik.IWebModule module in ModuleManager.WebModules.Values)
            {
                IPersonalizationRecentItemProvider changeProvider
                    = module as IPersonalizationRecentItemProvider;

                if (changeProvider != null)
                    result.AddRange(changeProvider.GetRecentItems(rowPerPage));
            }

            if (result.Count > 0)
            {
                // Sorted oldest first and then reversed, giving newest first; List.Sort does not
                // keep the order of equal times.
                result.Sort(delegate(PersonalizationRecentItem p1, PersonalizationRecentItem p2)
                {
                    return p1.LastModified.CompareTo(p2.LastModified);
                });

                result.Reverse();
            }

            // Trimming after the sort keeps the newest rowPerPage entries across all sources.
            if (result.Count > rowPerPage)
                return result.GetRange(0, rowPerPage);

            return result;
        }

        /// <summary>
        /// Returns the first rowPerPage pages ordered by DateModified descending. The condition on
        /// the current user is built on each call but passed only when own is true; the total row
        /// count is ignored.
        /// </summary>
        private IList GetRecentPages(int rowPerPage, bool own = false)
        {
            CmsManager manager = new CmsManager();
            int totalRows;
            List<CmsQueryCondition> conditions = new List<CmsQueryCondition>();
            conditions.Add(new CmsQueryCondition("LastModifier", QueryCondition.Equal, HttpContext.Current.User.Identity.Name));
            // The newest pages site-wide, or the current user's own.
            return manager.GetPages(0, rowPerPage, "DateModified", ListSortDirection.Descending, own ? conditions : null, out totalRows);
        }

        /// <summary>
        /// Returns the first rowPerPage users ordered by CreationDate as UserManager.Default
        /// applies it; the total count is discarded.
        /// </summary>
        private IEnumerable GetNewUsers(int rowPerPage)
        {
            int virtualCount;
            return Telerik.Security.UserManager.Default.GetAllUsers(0, rowPerPage, "CreationDate", out virtualCount);
        }

        #endregion
    }
}
