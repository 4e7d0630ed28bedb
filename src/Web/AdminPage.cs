/*
 * Base class for admin pages. Before anything else it can stop a request that lacks a required
 * global permission. During load and pre-render it ties the page to the master's menu, adds a
 * stylesheet and builds the browser title. MenuItemName drives all three steps, so subclasses must
 * return a non-null value. The part of that name before the first underscore picks both the
 * stylesheet and the container class.
 */
using System;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Security;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Web
{
    public abstract class AdminPage : CmsPageBase
    {
        public abstract string MenuItemName { get; }

        /// <summary>
        /// Zero means no permission check; any other value is passed to GlobalPermission as the
        /// rights to demand.
        /// </summary>
        public virtual int RightsRequired
        {
            get { return 0; }
        }

        public virtual string ContentTitle
        {
            get
            {
                return string.Empty;
            }
        }

        protected virtual bool RenderIE6OnlyCss
        {
            get { return false; }
        }

        protected override void OnPreInit(EventArgs e)
        {
            if (RightsRequired != 0)
            {
                GlobalPermission perm = new GlobalPermission(RightsRequired);
                if (!perm.CheckDemand())
                {
                    // Renders the no-permission page in place and ends the request.
                    // Base PreInit is skipped for this request.
                    Server.Execute("~/Sitefinity/nopermissions.aspx", false);
                    Response.End();
                    Visible = false;
                    return;
                }
            }

            base.OnPreInit(e);
            // Set after the base PreInit, so the page runs with an empty theme name whatever the
            // base assigned.
            Theme = "";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The menu item id is the menu name prefixed with "mnu_", e.g. "admin_tools" selects
            // "mnu_admin_tools"; when the master is not a menu container, nothing is selected.
            if (Master is IMenuContainer)
            {
                ((IMenuContainer)Master).SelectMenuItem("mnu_" + MenuItemName);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string contentItemName = string.Empty;
            // Example: "admin_tools" gives topNodeName "admin", the stylesheet admin.css and
            // container class "admin tools"; a name without an underscore is used whole for both.
            string[] parts = MenuItemName.Split('_');
            string topNodeName = parts[0];

            HtmlLink cssLink = new HtmlLink();
            cssLink.Href = ResolveUrl("~/Sitefinity/Admin/Themes/Default/" + topNodeName + ".css");
            cssLink.Attributes.Add("rel", "stylesheet");
            cssLink.Attributes.Add("type", "text/css");
            Header.Controls.Add(cssLink);

            if (RenderIE6OnlyCss)
            {

                // Emitted inside a conditional comment, so only Internet Explorer loads the extra
                // ie6 stylesheet for the same top node.
                string cssLinkIE6 = string.Format(@"<!--[if IE]>
<style type=""text/css"">
    @import url(""{0}"");
</style>
<![endif]-->", ResolveUrl("~/Sitefinity/Admin/Themes/Default/" + topNodeName + "ie6.css"));
                Header.Controls.Add(new System.Web.UI.LiteralControl(cssLinkIE6));
            }

            if (Master is IMenuContainer)
            {
                if (parts.Length > 1)
                {
                    ((IMenuContainer)Master).SetContainerClass(topNodeName + " " + parts[1]);
                }
                else
                {
                    ((IMenuContainer)Master).SetContainerClass(topNodeName);
                }
                // The selected menu text becomes the title fallback when ContentTitle is empty.
                contentItemName = ((IMenuContainer)Master).SelectedMenuItemText;
            }

            string projName = UrlHelper.GetProjectName();
            if (projName.Length > 0)
            {
                projName += " > ";
            }

            // Example: project "Demo" and menu text "Pages" give "Demo > Pages - " followed by the
            // product short version; with no project name the "Demo > " prefix is dropped.
            Title = projName + (string.IsNullOrEmpty(ContentTitle) ? contentItemName : ContentTitle) + " - " + CmsHelper.ProductShortVersion;
        }
    }
}
