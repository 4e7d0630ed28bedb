using System;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Event arguments for working with securable objects.
    /// </summary>
    public class SecuredObjectEventArgs : EventArgs
    {
        private ISecuredBase securedObj;

        /// <summary>
        /// Creates a new instance of <see cref="Telerik.Cms.Web.UI.SecuredObjectEventArgs"/>
        /// </summary>
        public SecuredObjectEventArgs()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="Telerik.Cms.Web.UI.SecuredObjectEventArgs"/>
        /// </summary>
        /// <param name="securedObj">An <see cref="Telerik.Security.Permissions.ISecuredBase"/> object.</param>
        public SecuredObjectEventArgs(ISecuredBase securedObj)
        {
            this.securedObj = securedObj;
        }

        /// <summary>
        /// An <see cref="Telerik.Security.Permissions.ISecuredBase"/> object.
        /// </summary>
        public ISecuredBase SecuredObject
        {
            get { return this.securedObj; }
            set { this.securedObj = value; }
        }
    }
}
