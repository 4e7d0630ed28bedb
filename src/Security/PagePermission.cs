/*
 * Permission over a single secured page. Owners get the base default owner rights plus
 * ChangeProperties and ModifyLayout, combined by bitwise OR in the static constructor, and the new
 * field hides the inherited one. The ICmsPage constructors cast to ISecured, and the constructor
 * without rights requests 0.
 */
using System.Security.Permissions;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
    public class PagePermission : ApplicationPermission
    {
        new public static readonly int DefaultOwnerRights;

        static PagePermission()
        {
            DefaultOwnerRights = ApplicationPermission.DefaultOwnerRights
                | PageRights.ChangeProperties
                | PageRights.ModifyLayout;
        }

        public PagePermission(ICmsPage cmsPage)
            : this((ISecured)cmsPage)
        { }

        public PagePermission(ICmsPage cmsPage, int requestedRights)
            : this((ISecured)cmsPage, requestedRights)
        { }

        public PagePermission(ISecured secured)
            : base(secured, 0)
        { }
        public PagePermission(ISecured secured, int requestedRights)
            : base(secured, requestedRights)
        { }
        public PagePermission(PermissionState state)
            : base(state)
        { }
    }
}
