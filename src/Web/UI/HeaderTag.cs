/*
 * Serves as the container for one header tag in the HeaderTags list. Binding copies the tag name
 * into a TagName literal and passes the attribute dictionary to a TagAttributes child named
 * Attributes, both supplied by the item template. The tag name persists in control state, so a
 * rebuilt item can still find its descriptor, and child commands bubble up as a Command event.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Telerik.Cms;
using Telerik.Cms.Web.UI;
    
namespace Telerik.Cms.Web.UI
{
	public class HeaderTag : Control, IDataItemContainer, INamingContainer
	{ 
		public event EventHandler<HeaderTagCommandEventArgs> Command;

		private string tagName;
        private int index;
        private IHeaderControl data;
        private TagAttributes tagAttributes;
        private ICheckBoxControl checkControl;
        private HeaderTags parent;

        public HeaderTag(int index, IHeaderControl data, HeaderTags parent)
        {
            this.index = index;
            this.data = data;
            this.parent = parent;
        }

        public IHeaderControl DataItem
        {
            get { return data; }
            set { data = value; }
        }

        object IDataItemContainer.DataItem
        {
            get { return data; }
        }

        public int DataItemIndex
        {
            get { return index; }
        }

        public string TagName
        {
            get { return tagName; }
        }

        int IDataItemContainer.DisplayIndex
        {
            get { return index; }
        }
		
		public override void DataBind()
		{
            // The tag name is read from the data item here and kept afterwards, because the parent
            // clears DataItem once binding finishes.
            this.tagName = this.data.TagName;
            ITextControl literal = this.FindControl("TagName") as ITextControl;
            if (literal != null)
            {
                literal.Text = this.tagName;
            }
            // Only a freshly added dummy flags its attributes control as new.
            if (this.data is HeaderControlDummy && ((HeaderControlDummy)this.data).IsNew)
            {
                this.AttributesControl.IsNew = true;
            }
            this.AttributesControl.DataSource = this.data.GetAttributes();
            this.AttributesControl.DataBind();								
		}

        internal Dictionary<string, string> GetAttributes()
        {
            return this.AttributesControl.GetAttributes(); 
        }

        /// <summary>
        /// Looked up once by the ID Attributes and then cached. It is null if the template supplies
        /// no such control.
        /// </summary>
        internal TagAttributes AttributesControl
        {
            get
            {
                if (this.tagAttributes == null)
                {
                    this.tagAttributes =
                        this.FindControl("Attributes") as TagAttributes;
                }
                return this.tagAttributes;
            }
        }
		
		internal Dictionary<string, HeaderTagAttribute> GetAllAttributes()
		{
			// Relies on tagName, which control state restores, to pick this tag's descriptor from
			// the parent's Tags table.
			return ((TagDescriptor)this.parent.Tags[this.tagName]).Attributes; 
		}

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override object SaveControlState()
        {
            return this.tagName;
        }

        protected override void LoadControlState(object savedState)
        {
            this.tagName = (string)savedState; 
        }

        /// <summary>
        /// Any command from a child, such as the Delete link, is wrapped together with this item
        /// and raised as Command. Returning true stops it from bubbling further.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args) 
        { 
            // Handle event
            if (args is CommandEventArgs)
            {
                HeaderTagCommandEventArgs ce = new HeaderTagCommandEventArgs(this, source, (CommandEventArgs)args);
                this.OnCommand(ce);
                return true;
            }
            return false;
        }

        protected void OnCommand(HeaderTagCommandEventArgs e) 
        { 
            if (Command != null) 
            {
                Command(this, e);
            }            
        } 		
	} 
}
