/*
 * Permission check against the site-wide security object; the rights-only constructor targets the
 * GlobalPermissions singleton, and the others pass an explicit object or a PermissionState to
 * ApplicationPermission.
 */
using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
    public class GlobalPermission : ApplicationPermission
    {
        public GlobalPermission(int requestedRights)
            : this(GlobalPermissions.Instance, requestedRights)
        { }

        public GlobalPermission(GlobalPermissions secObj, int requestedRights)
            : base(secObj, requestedRights)
        { }

        public GlobalPermission(System.Security.Permissions.PermissionState state)
            : base(state)
        { }
    }
}
