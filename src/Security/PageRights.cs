/*
 * Page rights built on CrudRights: the constructor appends four keys to the inherited keys list,
 * and each static property returns the value the shared instance gives for its key through
 * GetValue. The single instance is created when the type initializes, and PagePermission reads
 * ChangeProperties and ModifyLayout from it for its owner defaults.
 */
using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
    public class PageRights : CrudRights
    {
        private const string changePropsKey = "ChangeProperties";
        private const string approveKey = "Approve";
        private const string publishKey = "Publish";
        private const string modifyLayoutKey = "ModifyLayout";

        private static PageRights instance = new PageRights();

        protected PageRights()
        {
            this.keys.Add(PageRights.changePropsKey);
            this.keys.Add(PageRights.approveKey);
            this.keys.Add(PageRights.publishKey);
            this.keys.Add(PageRights.modifyLayoutKey);
        }

        public static int ChangeProperties
        {
            get { return instance.GetValue(changePropsKey); }
        }

        public static int ModifyLayout
        {
            get { return instance.GetValue(modifyLayoutKey); }
        }

        public static int Approve
        {
            get { return instance.GetValue(approveKey); }
        }

        public static int Publish
        {
            get { return instance.GetValue(publishKey); }
        }

        public static PageRights Instance
        {
            get { return instance; }
        }
    }
}
