/*
 * Checks that a page name is unique among the children of one parent, ignoring case, while
 * optionally skipping one page by ID. Eval reads the siblings through a CmsManager, either the one
 * given or one created on first use, and returns false on the first clash; Message gives the text
 * shown when it fails.
 */
using System;
using Telerik.Utilities;
using Telerik.Cms.Resources;

namespace Telerik.Cms
{
    /// <summary>
    /// Contraint that checks for sibling page names. No two pages School and school are allowed in the same parent.
    /// </summary>
    public class PageNameConstraint : IConstraint
    {
        private Guid parentId;
        private string pageName;
        /// <summary>
        /// A sibling with this ID is skipped, so a page being renamed is not compared with itself;
        /// it defaults to Guid.Empty.
        /// </summary>
        private Guid excludePageId;
        private CmsManager manager;

        public PageNameConstraint(Guid parentId, string pageName)
            :this(parentId, pageName, null, Guid.Empty)
        { }

        public PageNameConstraint(Guid parentId, string pageName, CmsManager manager)
            :this(parentId, pageName, manager, Guid.Empty)
        { }

        public PageNameConstraint(Guid parentId, string pageName, Guid excludePageId)
            :this(parentId, pageName, null, excludePageId)
        { }

        public PageNameConstraint(Guid parentId, string pageName, CmsManager manager, Guid excludePageId)
        {
            this.parentId = parentId;
            this.pageName = pageName;
            this.manager = manager;
            this.excludePageId = excludePageId;
        }

        #region IConstraint Members

        public bool Eval()
        {
            if (manager == null) manager = new CmsManager();
            System.Collections.IList siblings = manager.GetPages(this.parentId);
            foreach (ICmsPage page in siblings)
            {
                // The comparison is ordinal and case-insensitive, so a sibling named "School"
                // blocks "school".
                if (page.ID != excludePageId)
                    if (page.Name.Equals(pageName, StringComparison.OrdinalIgnoreCase))
                        return false;
            }
            return true;
        }

        public string Message
        {
            get { return Messages.PageNameConsistencyMsg; }
        }

        #endregion
    }
}
