using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
    /// <summary>
    /// Site-wide rights as distinct power-of-two flags, so they can be combined with bitwise OR.
    /// For example, ManageUsers | CmsAccess equals 17.
    /// </summary>
    public class GlobalRights : Rights
    {
        protected GlobalRights()
        {
        }

        /// <summary>
        ///   Local variable for manage user roles
        /// </summary>
        [LocalRight("ManageUsers")]
        public static int ManageUsers
        {
            get { return 1; }
        }

        /// <summary>
        ///   Local variable for manage role permissions
        /// </summary>
        [LocalRight("ManagePermissions")]
        public static int ManagePermissions
        {
            get { return 2; }
        }

        /// <summary>
        ///   Local variable for manage files
        /// </summary>
        [LocalRight("ManageFiles")]
        public static int ManageFiles
        {
            get { return 4; }
        }

        /// <summary>
        ///   Local variable for edit templates
        /// </summary>
        [LocalRight("EditTemplates")]
        public static int EditTemplates
        {
            get { return 8; }
        }

        /// <summary>
        ///   Local variable for CMS access
        /// </summary>
        [LocalRight("CMSAccess")]
        public static int CmsAccess
        {
            get { return 16; }
        }

        /// <summary>
        /// Singleton for this class
        /// </summary>
        /// <remarks>A singleton is needed as its methods implementations are not static.</remarks>
        public static GlobalRights Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// The instance is created during static initialization of this class, so Instance never
        /// returns null.
        /// </summary>
        private static GlobalRights instance = new GlobalRights();
    }
}
