/*
 * Base for module admin pages: it takes the module named in the module query value, or else the
 * first registered module that passes the user's minimal permission check, and uses its name for
 * the menu item.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// Represents easier way to create administration pages for IModules
    /// </summary>
    public class ModulesAdminPage: AdminPage
    {
        public override string MenuItemName
        {
            get
            {
                // With no module resolved, the menu item is plain modules; otherwise modules_ is
                // followed by the module name.
                if (this.Module != null)
                    return "modules_" + this.Module.Name;
                else
                    return "modules";
            }
        }

        /// <summary>
        /// Gets the Module specified in the querystring
        /// </summary>
        public Telerik.IWebModule Module
        {
            get
            {
                // Resolves at most once per instance, even when nothing is found; with no
                // registered modules initialized stays false and the lookup is tried again.
                if (!this.initialized && this.module == null && ModuleManager.WebModules.Count > 0)
                {
                    string moduleName = this.Request.QueryString["module"];
                    if (!String.IsNullOrEmpty(moduleName) == true)
                    {
                        // The name is lowercased for the lookup; a named module the user may not
                        // use throws SecurityException instead of falling back to another module.
                        this.module = ModuleManager.WebModules[moduleName.ToLower()];
                        if (!Util.CheckMinimalPermissions(this.module))
                        {
                            throw new System.Security.SecurityException(String.Format(Messages.InsufficientPermissionsForModule, moduleName));
                        }
                    }
                    else
                    {
                        // Without a name, the first module in the collection's order that passes
                        // the permission check is taken; if none passes, module stays null.
                        IEnumerator<Telerik.IWebModule> enumerator = ModuleManager.WebModules.Values.GetEnumerator();
                        while (enumerator.MoveNext() == true)
                        {
                            if (Util.CheckMinimalPermissions(enumerator.Current) == true)
                            {
                                this.module = enumerator.Current;
                                break;
                            }
                        }
                    }
                    this.initialized = true;
                }
                return this.module;
            }
        }

        private bool initialized;
        private Telerik.IWebModule module;
    }
}
