/*
 * Renders a tag's attributes as an ordered list. Each bound name/value pair becomes a TagAttribute
 * row inside an <li>, built from a text template or a drop-down template depending on whether its
 * definition has predefined values. A final <li> offers a drop-down of defined names not yet
 * shown. The row kinds and the IsNew flag live in control state, so rows can be rebuilt on
 * postback before any rebinding. Adding a name or deleting a row gathers the current values, edits
 * the dictionary and rebinds, which recreates every row. Attribute definitions come from the
 * HeaderTag owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.UI.HtmlControls;
using System.Data;
using Telerik.Cms.Resources;


namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:TagAttributes runat=server></{0}:TagAttributes>")]
    public class TagAttributes : CompositeDataBoundControl
    {
        /// <summary>
        /// Chooses which template a row uses; one entry per row position is kept in attributeTypes.
        /// </summary>
        private enum AttributeType : byte
        {
            Text,
            Select
        }

        /// <summary>
        /// Source of attribute definitions through GetAllAttributes. With the parameterless
        /// constructor it stays null, so any call reaching GetAllAttributes, including
        /// CreateChildControls, throws.
        /// </summary>
        private HeaderTag parent;
        private DropDownList ddlAttrNames;
        private List<TagAttribute> attribs;
        private ITemplate itemTemplate;
        private ITemplate enumItemTemplate;
        /// <summary>
        /// Indexed by row position. It is filled during binding and restored from control state on
        /// postback, where no dictionary is available to recompute it.
        /// </summary>
        private AttributeType[] attributeTypes;
        private bool isNew;

        public TagAttributes() { }

        public TagAttributes(HeaderTag parent)
        {
            this.parent = parent;
        }

        #region Properties

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Ol; }
        }

        [
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(TagAttributes)),
        DefaultValue((string)null),
        Browsable(false)
        ]

        public virtual ITemplate ItemTemplate
        {
            get
            {
                return itemTemplate;
            }
            set
            {
                itemTemplate = value;
            }
        }

        [
        Browsable(false),
        PersistenceMode(PersistenceMode.InnerProperty), 
        DefaultValue((string)null), 
        TemplateContainer(typeof(TagAttributes))
        ]

        public virtual ITemplate EnumItemTemplate
        {
            get
            {
                return enumItemTemplate;
            }
            set
            {
                enumItemTemplate = value;
            }
        }

        public bool IsNew
        {
            get
            {
                return this.isNew;
            }
            set
            {
                this.isNew = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Falls back to the "TagAttributes" class when none is set. Base is not called, so the
        /// class attribute is the only one this method adds.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(this.CssClass))
            {
                this.CssClass = "TagAttributes";
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// The array order (types, then isNew) must match the order LoadControlState reads.
        /// </summary>
        protected override object SaveControlState()
        {
            return new object[] { this.attributeTypes, this.isNew };
        }

        protected override void LoadControlState(object savedState)
        {
            object[] states = (object[])savedState;
            this.attributeTypes = (TagAttributes.AttributeType[])states[0];
            this.isNew = (bool)states[1];
        }

        /// <summary>
        /// When binding, the source must be a Dictionary&lt;string, string&gt;, and the row kinds
        /// are computed in its enumeration order. On postback, dataBinding is false: the base class
        /// passes a placeholder sequence sized by the saved row count, and the kinds come from
        /// control state. For example, {href, target} where target has predefined values gives
        /// [Text, Select].
        /// </summary>
        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            attribs = new List<TagAttribute>();

            if (dataSource != null)
            {
                if (dataBinding)
                {
                    Dictionary<string, string> dataSourceCollection = (Dictionary<string, string>)dataSource;

                    attributeTypes = new TagAttributes.AttributeType[dataSourceCollection.Count];
                    int i = 0;
                    foreach (KeyValuePair<string, string> keyValue in dataSourceCollection)
                    {
                        HeaderTagAttribute attr = parent.GetAllAttributes()[keyValue.Key];
                        attributeTypes[i] = attr.HasPredifinedValues ? AttributeType.Select : AttributeType.Text;
                        i++;
                    }
                }

                IEnumerator enumerator = dataSource.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // attribs.Count before the Add equals this row's position, so it serves both
                    // as the row's DataItemIndex and as its index into attributeTypes.
                    TagAttribute item = new TagAttribute(attribs.Count, enumerator.Current, this);

                    ITemplate itemsTemplate;
                    if (attributeTypes[attribs.Count] == AttributeType.Select)
                    {
                        itemsTemplate = enumItemTemplate ?? new DefaultEnumItemTemplate(this);
                    }
                    else
                    {
                        itemsTemplate = itemTemplate ?? new DefaultItemTemplate(this);
                    }
                    // Templates fill the row before it joins the tree. A custom template must
                    // create controls with IDs "AttrName" and "AttrValue" for TagAttribute to find
                    // them.
                    itemsTemplate.InstantiateIn(item);

                    HtmlGenericControl li = new HtmlGenericControl("li");
                    // The row is placed in the page before DataBind, so its lookups and focus call
                    // run on a control that is already inside the page.
                    this.Controls.Add(li);                  
                    li.Controls.Add(item);
                    if (dataBinding)
                    {
                        item.DataBind();
                    }

                    attribs.Add(item);
                    item.Command += new EventHandler<TagAttributeCommandEventArgs>(item_Command);
                }
            }

            Dictionary<string, HeaderTagAttribute> attributes = this.GetAllAttributes();
            // The add footer appears only while some defined attribute has no row. For example, 5
            // definitions and 3 rows gives a footer; 3 and 3 gives none.
            if (attributes.Count > attribs.Count)
            {
                HtmlGenericControl li = new HtmlGenericControl("li");
                li.Attributes.Add("class", "commands");
                this.Controls.Add(li);              

                HtmlGenericControl main = new HtmlGenericControl("span");
                main.InnerText = Messages.AddNewAttribute;
                li.Controls.Add(main);

                ddlAttrNames = new DropDownList();
                ddlAttrNames.ID = "AttrNames";
                ddlAttrNames.AutoPostBack = true;
                ddlAttrNames.SelectedIndexChanged += new EventHandler(ddlAttrNames_SelectedIndexChanged);
                li.Controls.Add(ddlAttrNames);

                // Options are computed only while binding; on postback the drop-down's items
                // return through its own view state.
                if (dataBinding)
                {
                    Dictionary<string, string> dataSourceCollection = (Dictionary<string, string>)dataSource;
                    IList<string> attrSource = new List<string>();
                    // Each defined name that is not already a key of the bound dictionary becomes
                    // an option.
                    foreach (string key in attributes.Keys)
                    {
                        bool keyExists = false;
                        for (int j = 0; j < attribs.Count; j++)
                        {
                            if (dataSourceCollection.ContainsKey(key))
                            {
                                keyExists = true;
                                break;
                            }
                        }
                        if (!keyExists)
                        {
                            attrSource.Add(key);
                        }
                    }
                    ddlAttrNames.DataSource = attrSource;
                    ddlAttrNames.DataBind();
                    // The placeholder at index 0 is what the change handler treats as "nothing
                    // chosen".
                    ddlAttrNames.Items.Insert(0, "[Select to add]");
                }
            }
            return attribs.Count;
        }

        /// <summary>
        /// Only "Delete" is handled. The row is removed by its index, and the rest are rebound with
        /// empty values kept (checkForEmpty false), so blank rows survive a delete.
        /// </summary>
        private void item_Command(object sender, TagAttributeCommandEventArgs e)
        {
            if (e.CommandName.Equals("Delete"))
            {
                this.attribs.RemoveAt(e.Item.DataItemIndex);
                this.DataSource = this.GetAttributes(false);
                this.DataBind();
            }
        }

        internal Dictionary<string, HeaderTagAttribute> GetAllAttributes()
        {
            return parent.GetAllAttributes();
        }

        internal Dictionary<string, string> GetAttributes()
        {
            return GetAttributes(true);
        }

        /// <summary>
        /// With checkForEmpty true, rows whose current value is "" are dropped. For example,
        /// href="x" and title="" gives {href: "x"}.
        /// </summary>
        private Dictionary<string, string> GetAttributes(bool checkForEmpty)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            foreach (TagAttribute attrib in this.attribs)
            {
                if (!checkForEmpty || !attrib.Value.Equals(""))
                {
                    attributes.Add(attrib.Name, attrib.Value);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Rebinds from the current non-empty values plus the chosen name with an empty value. For
        /// example, rows href="x" and title="" plus a chosen "rel" rebind to {href: "x", rel: ""},
        /// so the blank title row disappears.
        /// </summary>
        private void ddlAttrNames_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlAttrNames.SelectedIndex == 0)
            {
                return;
            }

            Dictionary<string, string> attributes = this.GetAttributes();
            attributes.Add(ddlAttrNames.SelectedValue, string.Empty);
            this.DataSource = attributes;
            this.DataBind();
        }
		
        /// <summary>
        /// Removes the row at that position, then rebinds without empty-valued rows.
        /// </summary>
        internal void RemoveAt(int index)
        {
            this.attribs.RemoveAt(index);

            this.DataSource = this.GetAttributes();
            this.DataBind();           
        }
        #endregion

        /// <summary>
        /// Builds a text row: a label tied to "AttrValue", a TextBox with that ID, and a Delete
        /// link whose command bubbles through TagAttribute to item_Command.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            private TagAttributes owner;

            public DefaultItemTemplate(TagAttributes owner)
            {
                this.owner = owner;
            }

            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                FieldLabel attrNameLabel = new FieldLabel();
                attrNameLabel.ID = "AttrName";
                attrNameLabel.TargetID = "AttrValue";
                container.Controls.Add(attrNameLabel);
                TextBox valueTextBox = new TextBox();
                valueTextBox.ID = "AttrValue";
                valueTextBox.CssClass = "AttrValue";

                container.Controls.Add(valueTextBox);
                LinkButton deleteButton = new LinkButton();
                deleteButton.Text = Messages.Delete;
                deleteButton.CommandName = "Delete";
                deleteButton.CssClass = "Delete";
                container.Controls.Add(deleteButton);
            }
            #endregion
        }

        /// <summary>
        /// Same layout as the text row, but the value is a DropDownList. Because it is a
        /// ListControl, TagAttribute.DataBind fills it from the predefined values.
        /// </summary>
        private class DefaultEnumItemTemplate : ITemplate
        {
            private TagAttributes owner;

            public DefaultEnumItemTemplate(TagAttributes owner)
            {
                this.owner = owner;
            }

            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                FieldLabel attrNameLabel = new FieldLabel();
                attrNameLabel.ID = "AttrName";
                attrNameLabel.TargetID = "AttrValue";
                container.Controls.Add(attrNameLabel);
                DropDownList valueDdl = new DropDownList();
                valueDdl.ID = "AttrValue";
                container.Controls.Add(valueDdl);
                LinkButton deleteButton = new LinkButton();
                deleteButton.Text = Messages.Delete;
                deleteButton.CommandName = "Delete";
                deleteButton.CssClass = "Delete";
                container.Controls.Add(deleteButton);
            }
            #endregion
        }
    }
}
