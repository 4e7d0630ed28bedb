/*
 * Describes one entry of the CMS control toolbox, adding a section, an optional control URL and a
 * captured load error to the base toolbox item. Entries are built from another toolbox item, from
 * a Type, from a URL or from an exception. GetItemType later turns an entry into a Type by the
 * first source that applies: an error gives null, a URL is compiled, and otherwise the type name
 * is loaded from its assembly.
 */
using System;
using Telerik.Web;
using System.Web.UI;
using Telerik.Cms.Resources;
using System.Web.Compilation;

namespace Telerik.Cms
{
	public class CmsToolboxItem : ToolboxItem
	{
		private Exception exception;
		private string section;
		private string url;

		public CmsToolboxItem(IToolboxItem item, string section)
		{
			assmbName = item.AssemblyName;
			Icon = item.Icon;
			TypeName = item.TypeName;
			DisplayName = item.DisplayName;
			Description = item.Description;
			Company = item.Company;

			Section = section;
            
            // Only a CmsToolboxItem carries a URL, so the URL is copied only when the source item
            // is one.
            CmsToolboxItem cmsItem = item as CmsToolboxItem;
            if (cmsItem != null)
            {
                this.Url = cmsItem.Url;
            }
		}

		public CmsToolboxItem(IToolboxItem item, string section, string name, string description)
            : this(item, section, name, description, true)
        {
        }

        /// <summary>
        /// With overrideToolboxItem true, non-empty arguments replace the copied text; with false
        /// they only fill blanks. E.g. a source named "Image" with name "Picture" gives "Picture"
        /// in the first case and keeps "Image" in the second.
        /// </summary>
        public CmsToolboxItem(IToolboxItem item, string section, string name, string description, bool overrideToolboxItem)
            : this(item, section)
        {
            if (overrideToolboxItem)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    this.DisplayName = name;
                }
                if (!string.IsNullOrEmpty(description))
                {
                    this.Description = description;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.DisplayName))
                {
                    this.DisplayName = name;
                }
                if (string.IsNullOrEmpty(this.Description))
                {
                    this.Description = description;
                }
            }
        }

		public CmsToolboxItem(Type type, string section)
			: base(type)
		{
			Section = section;
		}

		public CmsToolboxItem(Type type, string section, string name, string description)
			: base(type)
		{
			Section = section;
			if (!string.IsNullOrEmpty(name))
			{
				DisplayName = name;
			}
			if (!string.IsNullOrEmpty(description))
			{
				Description = description;
			}
		}

        public CmsToolboxItem(string url, string section, string name, string description)
        {
            this.Url = url;
            this.Section = section;
            this.DisplayName = name;
            this.Description = description;
        }
		
		/// <summary>
		/// Type name and assembly are left unset here, and GetItemType returns null for any entry
		/// holding an exception.
		/// </summary>
		public CmsToolboxItem(Exception exception, string section)
		{
			this.exception = exception;
			this.section = section;
			base.DisplayName = Messages.ErrorLodingControl;
			base.Description = exception.Message;
		}

		public string Section
		{
			get
			{
				return this.section;
			}

			set
			{
				this.section = value;
			}
		}

        public string Url
        {
            get
            {
                return this.url;
            }

            set
            {
                this.url = value;
            }
        }

		public Exception Exception
		{
			get
			{
				return this.exception;
			}
		}

		public Type GetItemType()
		{
			// Checked first, so an entry built from an exception never tries to resolve a type.
			if (exception != null)
			{
				return null;
			}

            if (!string.IsNullOrEmpty(this.url))
            {
                // BuildManager compiles the virtual path, such as a user control file, and returns
                // the resulting type.
                return BuildManager.GetCompiledType(this.url);
            }
            
            return Type.GetType(this.TypeName + ", " + AssemblyFullName);
		}

		public override int GetHashCode()
		{
			int exceptionHash = 0;
			if (this.exception != null)
			{
				exceptionHash = this.exception.GetHashCode();
			}

			// The four strings are joined before hashing, so a null part counts as empty; the
			// exception hash is then merged in with a bitwise OR.
			return (this.section + this.Url + base.DisplayName + this.Description).GetHashCode() | exceptionHash;
		}
	}
}
