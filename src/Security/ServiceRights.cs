/*
 * Holds the single Allow right, value 1, for service permissions, exposed through one shared
 * instance created with the class.
 */
using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
    /// <summary>
    /// Container for rights used in ServicesPermission class
    /// </summary>
    public class ServiceRights : Rights
    {
        static private ServiceRights instance = new ServiceRights();
        protected ServiceRights()
            : base()
        {
        }

        [LocalRight("Allow")]
        public static int Allow
        { get { return 1; } }

        public static ServiceRights Instance
        { get { return ServiceRights.instance; } }
    }
}
