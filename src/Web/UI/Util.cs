using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;
using Telerik.Security;

namespace Telerik.Cms.Web.UI
{
    public class Util
    {
        /// <summary>
        /// Builds an asterisk-only validator with no tooltip.
        /// </summary>
        internal static RequiredFieldValidator CreateRequiredFieldValidator(string id, string validationGroup, Control controlToValidate)
        {
            return CreateRequiredFieldValidator(id, validationGroup, controlToValidate, string.Empty, "*");
        }

        internal static RequiredFieldValidator CreateRequiredFieldValidator(string id, string validationGroup, Control controlToValidate, string tooltip)
        {
            return CreateRequiredFieldValidator(id, validationGroup, controlToValidate, tooltip, "*");
        }

        /// <summary>
        /// ControlToValidate takes the control's ID, so that control must have an ID and must sit
        /// in the same naming container.
        /// </summary>
        internal static RequiredFieldValidator CreateRequiredFieldValidator(string id, string validationGroup, 
            Control controlToValidate, string tooltip, string message)
        {
            return new RequiredFieldValidator()
            {
                ID = id,
                CssClass = "validator",
                ControlToValidate = controlToValidate.ID,
                ValidationGroup = validationGroup,
                Display = ValidatorDisplay.Static,
                Text = message,
                ToolTip = tooltip
            };
        }

        #region Permission check
        /// <summary>
        /// Determines wether one or more of the roots associated with the module has an assigned role to it
        /// </summary>
        /// <param name="module">The module to check the permissions for</param>
        /// <param name="perm">The minimal relative index of the permissions to search for</param>
        /// <returns>True if at least one root has an associated role, false if no roots are available or this module is not of type <c>ISecured</c></returns>
        public static bool CheckPermissions(Telerik.IModule module, int perm)
        {
            if (module is ISecuredModule)
            {
                ISecuredModule securedModule = (ISecuredModule)module;
                foreach (ISecured root in securedModule.SecurityRoots.Values)
                {
                    Rights rights =  root.GetRights();
                    if (rights.Keys.Count > 0)
                    {
                        ApplicationPermission permission = new ApplicationPermission(root, perm);
                        if (permission.CheckDemand())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            return true;
        }
        /// <summary>
        /// Determines wether one or more of the roots associated with the module has an assigned role to it
        /// </summary>
        /// <param name="module">The module to check the permissions for</param>
        /// <returns>True if at least one root has an associated role, false if no roots are available or this module is not of type <c>ISecured</c></returns>
        public static bool CheckMinimalPermissions(Telerik.IModule module)
        {
            return Util.CheckPermissions(module, 1);
        }
        /// <summary>
        /// Determines wether there is an associated role to the security root
        /// </summary>
        /// <param name="servicePerm">The security root to check the permissions for</param>
        /// <returns>True if the security root has an associated role, otherwise false</returns>
        public static bool CheckMinimalServicePermissions(Telerik.Security.Permissions.ISecured servicePerm)
        {            
            // A root with no rights entries fails right away, without the demand being made.
            Rights rights = servicePerm.GetRights();
            if (rights.Keys.Count > 0)
            {
                ApplicationPermission permission = new ApplicationPermission(servicePerm, 1);
                if (permission.CheckDemand())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

    }
}
