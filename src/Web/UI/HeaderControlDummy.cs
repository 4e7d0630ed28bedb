/*
 * Holds a header tag in memory while it is edited, outside any page. It pairs a tag descriptor
 * with attribute values, and LoadControl turns them into an HTML control for a page header.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;

namespace Telerik.Cms.Web.UI
{
    internal class HeaderControlDummy : IHeaderControl
    {
        Dictionary<string, string> attributes;
        TagDescriptor tagDescriptor;
        private bool isNew;
        
        public HeaderControlDummy(TagDescriptor tagDescriptor)
            : this(tagDescriptor, null)
        {
            // Only this constructor marks the tag as new, as when a tag type is freshly added and
            // has no values yet.
            this.isNew = true; 
        } 
                
        public HeaderControlDummy(TagDescriptor tagDescriptor, Dictionary<string, string> attributes)
        {                 
            this.tagDescriptor = tagDescriptor;
            this.attributes = attributes;
        } 
        
        #region IHeaderControl Members
               
        public IPage Page
        {
            get { return null; }
        }

        public Guid PageID
        {
            get { return Guid.Empty; }
        }

        public Dictionary<string, string> GetAttributes()
        {
            // When no values were supplied, one entry is created for each attribute the descriptor
            // defines, each set to an empty string, so a new tag shows every known attribute
            // blank. The dictionary is cached, and each call returns the same instance.
            if (this.attributes == null)
            {
                this.attributes = new Dictionary<string, string>();
                foreach (string attributeName in this.tagDescriptor.Attributes.Keys)
                {
                    this.attributes.Add(attributeName,
                        string.Empty);                 
                }
            }
            return this.attributes; 
        }

        public string TagName
        {
            get { return tagDescriptor.Name; }
        }

        #endregion

        public Control LoadControl()
        {
            // The descriptor decides the element type, and each attribute value is then copied
            // onto the new control.
            HtmlControl control = this.tagDescriptor.CreateHtmlControl();
            foreach (KeyValuePair<string, string> attribute in this.attributes)
            {
                control.Attributes.Add(attribute.Key,
                    attribute.Value);
            }
            return control; 
        }

        public bool IsNew
        {
            get { return this.isNew; }
        } 
    }
}
