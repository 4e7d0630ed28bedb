/*
 * Admin page for tools. It picks the tool named by the "tool" query value, or else the first
 * registered tool, and reports a menu name that depends on whether a tool was found.
 */
using Telerik.Cms.Security;

namespace Telerik.Cms.Web
{
    public class ToolsAdminPage : AdminPage
    {
        private bool initialized;
        private ITool tool;

        /// <summary>
        /// Through AdminPage this gives admin.css and container class "admin tools" when a tool
        /// exists, else tools.css and class "tools".
        /// </summary>
        public override string MenuItemName
        {
            get
            {
                if (Tool != null)
                {
                    return "admin_tools";
                }
                else
                {
                    return "tools";
                }
            }
        }

        public ITool Tool
        {
            get
            {
                // Looked up once per page instance: after the first lookup the result, even null,
                // is reused. With no registered tools nothing is marked initialized, so the check
                // repeats on each access.
                if (!initialized && tool == null && ToolsManager.Tools.Count > 0)
                {
                    string toolName = Request.QueryString["tool"];
                    if (!string.IsNullOrEmpty(toolName))
                    {
                        // Tool names are looked up in lower case.
                        tool = ToolsManager.Tools[toolName.ToLower()];
                    }
                    else
                    {
                        // use the first tool
                        System.Collections.Generic.IEnumerator<ITool> e = ToolsManager.Tools.Values.GetEnumerator();
                        while (e.MoveNext())
                        {
                            tool = e.Current;
                            break;
                        }
                    }

                    initialized = true;
                }

                return tool;
            }
        }
    }
}
