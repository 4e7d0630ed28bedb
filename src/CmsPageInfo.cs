/*
 * Wraps one ICmsPage as a row object for page grids, turning its data into display strings, links
 * and flags. Name, DefaultUrl and WorkflowStatus are computed on first read and kept in fields,
 * and the page's workflow instance is fetched at most once, so an instance shows the page as it
 * was when each value was first read. When localization persistence is on, names get a culture
 * suffix and links go through language URL resolution. Status and HasWorkflowPermissions both
 * build on the cached workflow: Status turns its approval state into a localized label, and
 * HasWorkflowPermissions maps that state to a permission demand.
 */
using System;
using System.Web;
using System.Web.UI;
using Telerik.Security;
using Telerik.Cms.Web;
using Telerik.Cms.Security;
using Telerik.Localization;
using Telerik.Localization.Web;
using Telerik.Workflow;
using Telerik.Security.Permissions;

namespace Telerik.Cms
{

    /// <summary>
    /// Class used as DataItem in the AllPages grids
    /// </summary>
    public class CmsPageInfo
    {

        /// <summary>
        /// Set once GetWorkflow has been called, so a page with no workflow (a null result) is not
        /// queried again on every read.
        /// </summary>
        private bool workflowChecked;
        private WorkflowInstance workflow;
        /// <summary>
        /// Null until WorkflowStatus is first read; Status reads this field right after calling
        /// that getter, which has filled it by then.
        /// </summary>
        private string workflowStatus;

        ICmsPage cmsPage;

        private string name;
        private string url;

        public CmsPageInfo(ICmsPage cmsPage)
        {
            this.cmsPage = cmsPage;
        }

        public Guid ID
        {
            get { return cmsPage.ID; }
        }

        public int LangID
        {
            get { return cmsPage.LangID; }
        }

        public string Name
        {
            get
            {
                if (name == null)
                {
                    // Name holds HTML, because GetFullName joins encoded ancestor names with a
                    // markup separator, so it must be rendered without encoding it again.
                    name = GetFullName(cmsPage);
                    // With any persistence mode other than None, the culture name is appended,
                    // e.g. "About (en-US)", so language versions can be told apart in the grid.
                    if (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None)
                    {
                        name = name + " (" + LocalizationHelper.GetPageCulture(cmsPage).Name + ")";
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// Unlike Name, this is rebuilt on every read and holds only the page's own menu name, with
        /// the same culture suffix rule.
        /// </summary>
        public string MenuName
        {
            get
            {
                if (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None)
                {
                    return cmsPage.MenuName + " (" + LocalizationHelper.GetPageCulture(cmsPage).Name + ")";
                }
                else
                {
                    return cmsPage.MenuName;
                }
            }
        }

        public string DefaultUrl
        {
            get
            {
                if (url == null)
                {
                    // External URL pages keep their target URL as is; only internal pages get the
                    // preview query and language resolution.
                    if (cmsPage.PageType == CmsPageType.ExternalUrl)
                    {
                        url = cmsPage.ExternalUrl;
                    }
                    else
                    {
                        // The preview mode query is appended before language resolution, so
                        // ResolveLanguageUrl receives the whole URL including the query string.
                        url = cmsPage.DefaultUrl.Url + "?cmspagemode=preview";
                    }

                    if (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None
                        && cmsPage.PageType != CmsPageType.ExternalUrl)
                    {
                        url = Telerik.Cms.Web.UrlHelper.ResolveLanguageUrl(url, LocalizationHelper.GetPageCulture(cmsPage));
                    }
                }

                return url;
            }
        }

        public string AdminURL
        {
            get
            {
                // Built on every read; the page ID goes into the select query so the admin pages
                // screen opens with this page chosen.
                var pageUrl = UrlHelper.LowerAdminPath + "pages.aspx?select=" + cmsPage.ID.ToString();

                if (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.None)
                {
                    pageUrl = Telerik.Cms.Web.UrlHelper.ResolveLanguageUrl(pageUrl, LocalizationHelper.GetPageCulture(cmsPage));
                }
                return pageUrl;
            }
        }

        public DateTime DateModified
        {
            get
            {
                return cmsPage.DateModified;
            }
        }

        public string Modifier
        {
            get { return cmsPage.LastModifier; }
        }

        public bool Locked
        {
            get
            {
                // Only content pages have a staged version to lock, so every other page type
                // reports false without touching Staged.
                return (cmsPage.PageType == CmsPageType.ContentPage)
                    && cmsPage.Staged.Locked;
            }
        }

        public string TemplateName
        {
            get
            {
                // Page types other than content pages, and content pages without a staged
                // template, give an empty name.
                if (cmsPage.PageType == CmsPageType.ContentPage
                    && cmsPage.Staged.Template != null)
                {
                    return cmsPage.Staged.Template.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string TemplateUrl
        {
            get
            {
                if (cmsPage.PageType == CmsPageType.ContentPage
                    && cmsPage.Staged.Template != null)
                {
                    return UrlHelper.LowerAdminPath + "templates.aspx?select=" + cmsPage.Staged.Template.ID;
                }
                else
                {
                    // An inert link target lets the grid render the template link even when there
                    // is no template to open.
                    return "javascript:void(0)";
                }
            }
        }

        public bool Navigable
        {
            get { return cmsPage.Navigable; }
        }

        private bool HasChildren
        {
            get
            {
                // True when the page has at least one child page.
                return cmsPage.Pages.Count > 0;
            }
        }

        public string Status
        {
            get
            {
                // Order of checks: a lock wins over everything, then content pages show workflow
                // or page status, and every other page type is reported as published.
                if (this.Locked)
                {
                    return string.Format(Resources.Messages.LockedBy, cmsPage.Staged.Modifier);
                }
                else if (cmsPage.PageType == CmsPageType.ContentPage)
                {
                    if (cmsPage.CmsProvider.AllowPageWorkflow)
                    {
                        // The label is looked up under a key built from the status, e.g. approval
                        // status Draft gives "PageStatus_Draft"; when the resources hold no such
                        // entry, the raw status text is returned instead.
                        var status = Resources.Messages.ResourceManager.GetString("PageStatus_" + this.WorkflowStatus);
                        return status == null ? this.workflowStatus : status;
                    }
                    return cmsPage.Status.ToString();
                }
                return PageStatus.Published.ToString();
            }
        }

        public CmsPageType PageType
        {
            get { return cmsPage.PageType; }
        }

        public ICmsPage CmsPage
        {
            get { return cmsPage; }
        }
        /// <summary>
        /// Recurses up the Parent chain so the root comes first; e.g. page Team under About gives
        /// "About &lt;span class='sfParentOf'&gt;&amp;gt;&lt;/span&gt; Team", with each page name
        /// HTML-encoded.
        /// </summary>
        private string GetFullName(ICmsPage page)
        {
            if (page.Parent != null)
            {
                return GetFullName(page.Parent) + " <span class='sfParentOf'>&gt;</span> " + HttpUtility.HtmlEncode(page.Name);
            }
            return HttpUtility.HtmlEncode(page.Name);
        }

        public string WorkflowStatus
        {
            get
            {
                if (this.workflowStatus == null)
                {
                    this.workflowStatus = GetWorkflowStatus();
                }
                return this.workflowStatus;
            }
        }

        public bool HasWorkflowPermissions
        {
            get
            {
                // Without a workflow there is no approval stage to check, so the property returns
                // true.
                if (this.Workflow != null)
                {
                    PageWorkflow activity = (PageWorkflow)this.Workflow.Activity;

                    // Starts true so approval states not listed in the switch pass without any
                    // permission demand.
                    bool permissionsCheck = true;
                    var permission = new PagePermission(this.cmsPage);
                    // Each stage demands its own right: drafts and declined pages need Modify,
                    // pages awaiting approval need Approve, and approved pages need Publish.
                    switch (activity.ApprovalStatus)
                    {
                        case ApprovalStatus.Draft:
                        case ApprovalStatus.Declined:  
                            permissionsCheck = permission.CheckDemand(CrudRights.Modify);
                            break;
                        case ApprovalStatus.ForApproval:
                            permissionsCheck = permission.CheckDemand(PageRights.Approve);
                            break;
                        case ApprovalStatus.Approved:
                            permissionsCheck = permission.CheckDemand(PageRights.Publish);
                            break;
                    }
                    return permissionsCheck;
                }
                return true;
            }
        }

        WorkflowInstance Workflow
        {
            get
            {
                if (!this.workflowChecked)
                {
                    this.workflow = this.cmsPage.GetWorkflow();
                    this.workflowChecked = true;
                }
                return this.workflow;
            }
        }

        private string GetWorkflowStatus()
        {
            if (this.Workflow != null)
            {
                // The workflow activity is cast to PageWorkflow to read its approval stage, which
                // takes precedence over the page's own Status.
                return ((PageWorkflow)(this.Workflow.Activity)).ApprovalStatus.ToString();
            }
            return cmsPage.Status.ToString();
        }
    }
}
