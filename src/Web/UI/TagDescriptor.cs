/*
 * Base for the header tag types: each subclass supplies a tag name and registers its attributes.
 * From that name the base builds the editing dummy and the HTML control.
 */
using System.Collections.Generic;

namespace Telerik.Cms.Web.UI
{
    internal abstract class TagDescriptor
    {
        public abstract string Name
        {
            get;
        }

        protected abstract void AddAttributes();
        
        private Dictionary<string, HeaderTagAttribute> attributes;
        public Dictionary<string, HeaderTagAttribute> Attributes
        {
            get
            {
                if (this.attributes == null)
                {
                    // The dictionary must exist before AddAttributes runs, because AddAttibute
                    // writes into it. A repeated attribute name makes Dictionary.Add throw.
                    this.attributes = new Dictionary<string, HeaderTagAttribute>(); 
                    
                    AddAttributes();
                }
                return this.attributes;
            } 
        }        
        
        public virtual IHeaderControl CreateHeaderControl()
        {
            return new HeaderControlDummy(this);
        } 
        
        protected void AddAttibute(HeaderTagAttribute attr)
        {
            this.attributes.Add(attr.Name, attr);
        }
        
        public virtual System.Web.UI.HtmlControls.HtmlControl CreateHtmlControl()
        {
            return new System.Web.UI.HtmlControls.HtmlGenericControl(this.Name);
        }        
    }
}
