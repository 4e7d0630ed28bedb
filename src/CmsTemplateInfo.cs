/*
 * Wraps one IPageTemplate as a row object for template grids. Every property reads the template
 * again on each access and nothing is cached, so values follow any change to the wrapped template.
 */
using System;
using Telerik.Cms.Web;

namespace Telerik.Cms
{
    /// <summary>
    /// Class used as DataItem in the TemplatesForm grids
    /// </summary>
    public class CmsTemplateInfo
    {
        IPageTemplate template;

        public CmsTemplateInfo(IPageTemplate template)
        {
            this.template = template;
        }
		
		public Guid ID
		{
			get { return this.template.ID; }
		}
		
		public string Name
		{
			get { return this.template.Name; }
		}

        public string TemplateUrl
        {
            get
            {
                // Uses a fixed app-relative admin path, with the template ID as the select query.
                return "~/sitefinity/admin/templates.aspx?select=" + this.template.ID;
            }
        }

        public DateTime DateModified
        {
            get
            {
                // The modification date comes from the parent of the staged version, not from the
                // template object itself.
                return this.template.Staged.Parent.DateModified;
            }
        }

        public string Modifier
        {
            get { return this.template.Staged.Modifier; }
        }

        public bool Locked
        {
            get { return this.template.Staged.Locked; }
        }

		public string MasterPage
		{
			get { return this.template.MasterPage; }
		}
		
		public string Theme
		{
			get { return this.template.Theme; }
		}

        public DateTime DateCreated
        {
            get { return this.template.DateCreated; }
        }

        public string Status
        {
            get
            {
                // A locked template shows the lock message with the staged modifier's name in
                // place of its status.
                if(this.Locked)
                {
                    return string.Format(Resources.Messages.LockedBy, this.Modifier);
                }
                return this.template.Status.ToString();
            }
        }

        public IPageTemplate Template
        {
            get
            {
                return this.template;
            }
        }
    }
}
