/*
 * Secured object for a service type. Its ID is a GUID stored as a CMS variable keyed by the type's
 * full name, so instances for the same type share one ID. The first construction generates and
 * stores the GUID, and later ones parse it back.
 */
using System;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Framework;

namespace Telerik.Cms.Security
{
    /// <summary>
    /// This is secured object for ServicesPermission class
    /// </summary>
    public class ServicesPermissions : SecuredBase, IServiceName
    {
        private Guid rootId;
        private Type serviceType;

        public ServicesPermissions(Type serviceType)
            : base()
        {
            this.serviceType = serviceType;
            string assemblyName = serviceType.FullName;
            CmsManager cm = new CmsManager();
            string strID = cm.GetVariable(assemblyName);
            if (String.IsNullOrEmpty(strID))
            {
                this.rootId = Guid.NewGuid();
                cm.SetVariable(assemblyName, this.rootId.ToString());
            }
            else
            {
                // A stored value that is not a valid GUID makes the Guid constructor throw a
                // FormatException.
                this.rootId = new Guid(strID);
            }

            this.securityManager = new SecurityManager(cm.Provider.SecurityProviderName);
            this.rights = ServiceRights.Instance;
        }

        public override Guid ID
        {
            get { return this.rootId; }
        }

        #region IServiceName Members

        public string ServiceName
        {
            get 
            {
                // Creates a fresh instance of the service type on every read. The type needs a
                // public parameterless constructor and must implement IWebModule, or the creation
                // or the cast throws.
                IWebModule webModule = (IWebModule)Activator.CreateInstance(this.serviceType);
                return webModule.Name;
            }
        }
        
        #endregion

    }
}
