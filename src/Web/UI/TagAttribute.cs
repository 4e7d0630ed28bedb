/*
 * Provides one row of an attribute editor. It holds a name/value pair and its row position, and
 * fills the child controls with IDs "AttrName" and "AttrValue" when bound. It keeps only the
 * attribute name in control state across postbacks. Any command that bubbles up from its children
 * becomes a Command event that carries the row itself. The owning TagAttributes supplies the
 * attribute definitions that fill list-type value controls, and the IsNew flag that decides which
 * row gets focus.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    public class TagAttribute : Control, IDataItemContainer, INamingContainer
    {
        /// <summary>
        /// Backing delegate for the Command event; the explicit add/remove accessors change it, and
        /// OnCommand invokes it when it is not null.
        /// </summary>
        private EventHandler<TagAttributeCommandEventArgs> _command;
        private int index;
        private object data;
        private string attrName;
        private ITextControl valueText;
        private TagAttributes parent;

        public TagAttribute(int index, object data, TagAttributes parent)
        {
            this.index = index;
            this.data = data;
            this.parent = parent;
        }

        #region IDataItemContainer Members

        public object DataItem
        {
            get { return this.data; }
        }

        public int DataItemIndex
        {
            get { return this.index; }
        }

        int IDataItemContainer.DisplayIndex
        {
            get { return index; }
        }

        #endregion

        /// <summary>
        /// The bound item must be a KeyValuePair&lt;string, string&gt;, or the cast throws. Base
        /// DataBind is not called, so the children's own data-binding expressions are not evaluated
        /// here; the value list is bound explicitly instead.
        /// </summary>
        public override void DataBind()
        {
            KeyValuePair<string, string> keyValue = (KeyValuePair<string, string>)this.data;
            attrName = keyValue.Key;
            ITextControl attrLabelValue = FindControl("AttrName") as ITextControl;
            if (attrLabelValue != null)
            {
                attrLabelValue.Text = keyValue.Key;
            }

            if (ValueTextControl is ListControl)
            {
                ListControl list = (ListControl) ValueTextControl;
                // The indexer throws KeyNotFoundException if the row's name is not among the
                // owner's defined attributes.
                HeaderTagAttribute attr = parent.GetAllAttributes()[attrName];
                if (attr.PredefinedValues != null)
                {
                    list.DataSource = attr.PredefinedValues;
                    list.DataBind();
                }
                // The blank entry is inserted after binding so it always sits first. A stored
                // value is matched by item text. If no item matches, or the value is empty, no
                // item is marked selected.
                list.Items.Insert(0, new ListItem(String.Empty));

                if (!String.IsNullOrEmpty(keyValue.Value))
                {
                    ListItem item = list.Items.FindByText(keyValue.Value);
                    if (item != null)
                    {
                        item.Selected = true;
                    }
                }
            }
            else
            {
                ValueTextControl.Text = keyValue.Value;
            }

            // Only the first row (index 0) of a tag marked new receives focus.
            if (parent.IsNew && this.index == 0)
            {
                (ValueTextControl as Control).Focus();
            }
        }

        #region Properties
		
        public string Name
        {
            get
            {
                return attrName;
            }
        }
		
        /// <summary>
        /// Read live from the value control, so after a postback it returns the posted input rather
        /// than the originally bound value.
        /// </summary>
        public string Value
        {
            get
            {
                return ValueTextControl.Text;
            }
        }

        /// <summary>
        /// The lookup result is cached. If no child "AttrValue" implements ITextControl, this
        /// returns null, and Value and DataBind then throw NullReferenceException.
        /// </summary>
        internal ITextControl ValueTextControl
        {
            get
            {
                if (valueText == null)
                {
                    valueText = FindControl("AttrValue") as ITextControl;
                }
                return valueText;
            }
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Only the name is persisted, because the value comes back through the posted value
        /// control.
        /// </summary>
        protected override object SaveControlState()
        {
            return attrName;
        }

        protected override void LoadControlState(object savedState)
        {
            this.attrName = (string)savedState;
        }

        /// <summary>
        /// Every CommandEventArgs from a child, such as the Delete link, is wrapped and consumed
        /// (returns true), so it stops bubbling here. All other events continue upward.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            if (args is CommandEventArgs)
            {
                this.OnCommand(new TagAttributeCommandEventArgs(this, source, (CommandEventArgs)args));
                return true;
            }
            return false;
        }

        protected void OnCommand(TagAttributeCommandEventArgs e)
        {
            if (_command != null)
            {
                _command(this, e);
            }
        }

        public event System.EventHandler<TagAttributeCommandEventArgs> Command
        {
            add
            {
                _command += value;
            }
            remove
            {
                _command -= value;
            }
        }
    }
}
