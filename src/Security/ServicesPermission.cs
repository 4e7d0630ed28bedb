/*
 * Demands rights on a service's secured object but lets unrestricted users through before the
 * normal rights check runs. Constructors that take a Type build the secured object from it, and
 * those without requested rights pass 0.
 */
using System;
using System.Security;
using Telerik.Security;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
    /// <summary>
    /// This class demands permissions on services based on unrestricted users.
    /// </summary>
    public class ServicesPermission : ApplicationPermission
    {
        public ServicesPermission(Type serviceType)
            : this(new ServicesPermissions(serviceType))
        { }

        public ServicesPermission(ServicesPermissions secObj)
            : base(secObj, 0)
        { }

        public ServicesPermission(Type serviceType, int requestedRights)
            : this(new ServicesPermissions(serviceType), requestedRights)
        { }

        public ServicesPermission(ServicesPermissions secObj, int requestedRights)
            : base(secObj, requestedRights)
        { }

        public override bool CheckDemand()
        {
            // Short-circuits the check, so an unrestricted user passes whatever rights are stored
            // for the service.
            if (Telerik.Security.SecurityManager.IsCurrentUserUnrestricted())
            {
                return true;
            }
            return base.CheckDemand();
        }
    }
}
