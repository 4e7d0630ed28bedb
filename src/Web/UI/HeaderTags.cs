/*
 * Edits the header tags of a page. Each bound IHeaderControl becomes a HeaderTag inside an li of
 * an ol, followed by an li holding one add button per key of Tags. Add and Delete commands rebuild
 * the data source from the current edited values and rebind. Update writes the result back to a
 * page by replacing its header controls.
 */
using System; 
using System.Web; 
using System.Security; 
using System.ComponentModel;
using System.Web.UI; 
using System.Web.UI.WebControls; 
using System.Web.UI.HtmlControls; 
using System.Collections;

using Telerik.Cms; 
using Telerik.Cms.Resources;
using System.Collections.Generic;

namespace Telerik.Cms.Web.UI
{
	[ToolboxData("<{0}:HeaderTags runat=server></{0}:HeaderTags>")]
	public class HeaderTags : CompositeDataBoundControl
	{ 
		private Hashtable _tagsHash;
	    private Repeater addTagCommands; 
	    private List<HeaderTag> tags;
	    private ITemplate itemTemplate;
		
		public HeaderTags() { } 
				
		[DefaultValue(null), Browsable(false)]  
		[TemplateContainer(typeof(HeaderTag))]
        [PersistenceMode(PersistenceMode.InnerProperty)]
		public virtual ITemplate ItemTemplate
		{
			get { return this.itemTemplate; }
			set { this.itemTemplate = value; } 
		} 
		
		protected override HtmlTextWriterTag TagKey 
		{
			get { return HtmlTextWriterTag.Ol; } 
		}
		
		/// <summary>
		/// Called with dataBinding true on DataBind, and with false when the control is rebuilt on
		/// postback. In the rebuild case the base class supplies a placeholder source sized by the
		/// returned count, so items get no data and depend on their own saved state.
		/// </summary>
		protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
		{ 
		    this.tags = new List<HeaderTag>(); 
		    if (dataSource != null) 
		    {
			    // populate rows from the IEnumerable data source
			    IEnumerator e = dataSource.GetEnumerator();
			    while (e.MoveNext()) 
			    {				
			        IHeaderControl item = (IHeaderControl)e.Current; 
				    HeaderTag tagTemp = new HeaderTag(this.tags.Count, item, this);
                    if (this.itemTemplate == null)
                    {
                        // Falls back to DefaultItemTemplate when no ItemTemplate was declared, and
                        // that template is then reused for every later item.
                        this.itemTemplate = new DefaultItemTemplate();
                    }
				    this.itemTemplate.InstantiateIn(tagTemp);
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    this.Controls.Add(li); 
                    li.Controls.Add(tagTemp);
				    if (dataBinding)
				    {
					    tagTemp.DataBind();
                        // The data item is dropped after binding, so later reads of attribute
                        // values go through the item's attributes control.
                        tagTemp.DataItem = null;
				    } 
				    this.tags.Add(tagTemp);
                    tagTemp.Command += new EventHandler<HeaderTagCommandEventArgs>(item_Command);
			    } 
		    }
		    
		    HtmlGenericControl commandList = new HtmlGenericControl("li"); 
		    commandList.Attributes.Add("class", "commands"); 
		    this.Controls.Add(commandList);
		    HtmlGenericControl addLabel = new HtmlGenericControl("span");
		    addLabel.InnerText = Messages.AddTag; 
		    commandList.Controls.Add(addLabel); 
		    HtmlGenericControl ul = new HtmlGenericControl("ul");
		    commandList.Controls.Add(ul);
		    this.addTagCommands = new Repeater(); 
		    this.addTagCommands.ID = "addTagCommands";
		    this.addTagCommands.ItemTemplate = new TagButtonTemplate(); 
		    this.addTagCommands.ItemCommand += new RepeaterCommandEventHandler(addTagCommands_ItemCommand);
		    ul.Controls.Add(this.addTagCommands);
		    if (dataBinding) 
		    { 
		        // Buttons are bound only during data binding. On postback the repeater restores
		        // its items without this step.
		        this.addTagCommands.DataSource = this.Tags.Keys;
		        this.addTagCommands.DataBind();
		    } 
		    return this.tags.Count;		    
		}

        void item_Command(object sender, HeaderTagCommandEventArgs e)
        {
            // Delete removes the item and rebinds from the values of the remaining items, which
            // renumbers their indexes. Deleting index 1 of three items leaves two, bound as 0 and
            // 1.
            if (e.CommandName.Equals("Delete"))
            {
                this.tags.RemoveAt(e.Item.DataItemIndex);
                this.DataSource = this.GetHeaderControls();
                this.DataBind(); 
            }  
        } 

        /// <summary>
        /// Takes a snapshot of the edited state by pairing each item's current attribute values
        /// with the descriptor found by its tag name. Items whose attribute dictionary is empty are
        /// left out, so they disappear on the next rebind or Update.
        /// </summary>
        private List<HeaderControlDummy> GetHeaderControls()
        {
            List<HeaderControlDummy> headers = new List<HeaderControlDummy>(); 
            if (this.tags != null) 
            {
                foreach (HeaderTag tag in this.tags)
                {
                    Dictionary<string, string> attributes = tag.GetAttributes(); 
                    if (attributes.Count > 0)
                    {
                        HeaderControlDummy hc = new HeaderControlDummy((TagDescriptor)this.Tags[tag.TagName], attributes);
                        headers.Add(hc);
                    }
                }
            } 
            return headers; 
        }
        
        private void addTagCommands_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            List<HeaderControlDummy> headers = this.GetHeaderControls(); 
            // The button's CommandName holds a Tags key, so this appends a new, empty dummy of
            // that tag type after the existing items.
            headers.Add(new HeaderControlDummy((TagDescriptor)this.Tags[e.CommandName]));
            this.DataSource = headers;
            this.DataBind(); 
        }  
        
        /// <summary>
        /// Builds a table with the tag name and a Delete link in the first cell and the attribute
        /// editor in the second. HeaderTag looks up the IDs TagName and Attributes, and the
        /// container must be a HeaderTag for the TagAttributes constructor.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HtmlGenericControl table = new HtmlGenericControl("table");
                container.Controls.Add(table);
                HtmlGenericControl thead = new HtmlGenericControl("thead"); 
                table.Controls.Add(thead);
                HtmlGenericControl tr = new HtmlGenericControl("tr");
                thead.Controls.Add(tr);
                HtmlGenericControl th = new HtmlGenericControl("th"); 
                th.Attributes.Add("class", "tagName"); 
                th.InnerText = Messages.Tag;
                tr.Controls.Add(th);
                th = new HtmlGenericControl("th");
                th.InnerText = Messages.Attributes;
                tr.Controls.Add(th);
                HtmlGenericControl tbody = new HtmlGenericControl("tbody");
                table.Controls.Add(tbody);
                tr = new HtmlGenericControl("tr");
                tbody.Controls.Add(tr);
                HtmlGenericControl firstCell = new HtmlGenericControl("th");
                tr.Controls.Add(firstCell);
                HtmlGenericControl h5 = new HtmlGenericControl("h5");
                firstCell.Controls.Add(h5);
                Literal tagNameLabel = new Literal();
                tagNameLabel.ID = "TagName";
                h5.Controls.Add(tagNameLabel);
                LinkButton deleteButton = new LinkButton();
                deleteButton.Text = Messages.DeleteTag;
                deleteButton.CommandName = "Delete";
                deleteButton.CssClass = "Delete";
                firstCell.Controls.Add(deleteButton);
                HtmlGenericControl secondCell = new HtmlGenericControl("td");
                tr.Controls.Add(secondCell);
                TagAttributes attrs = new TagAttributes((HeaderTag)container);
                attrs.ID = "Attributes";
                secondCell.Controls.Add(attrs);
            }
        }
        
        private class TagButtonTemplate : ITemplate
        {
            void ITemplate.InstantiateIn(Control container) 
            { 
                HtmlGenericControl li = new HtmlGenericControl("li"); 
                container.Controls.Add(li);
                LinkButton btn = new LinkButton(); 
                btn.CssClass = "AddTag";
                // Validation is skipped so a tag can be added while other fields are still
                // invalid.
                btn.CausesValidation = false;
                btn.DataBinding += new EventHandler(btn_DataBinding); 
                li.Controls.Add(btn); 
            } 
           
            private void btn_DataBinding(object sender, EventArgs e)
            {
                LinkButton sourceButton = (LinkButton)sender;
                RepeaterItem container = (RepeaterItem)sourceButton.NamingContainer;
                // The bound item is a Tags key, used both as the visible label and as the command
                // name that addTagCommands_ItemCommand looks up.
                sourceButton.Text = (string)container.DataItem;
                sourceButton.CommandName = (string)container.DataItem;                
            }
        }
        
        public Hashtable Tags
        {
            get
            {
                // Built once for each control instance. Its keys drive the add buttons and the
                // descriptor lookups by tag name, and a Hashtable does not keep insertion order,
                // so button order can differ from the order of these lines.
                if (this._tagsHash == null)
                {
                    this._tagsHash = new Hashtable();
                    this._tagsHash.Add("meta", new MetaTagDescriptor());
                    this._tagsHash.Add("link", new LinkTagDescriptor());
                }
                return this._tagsHash;
            }
        } 
                
        public void Update(IPage page) 
        { 
            // Rebuilds the items first so their values are available. All existing header controls
            // are then deleted before each snapshot is added as a control.
            this.EnsureChildControls(); 
            page.DeleteAllHeaderControls(); 
            List<HeaderControlDummy> headers = this.GetHeaderControls(); 
            foreach (HeaderControlDummy header in headers) 
            {
                page.AddHeaderControl(header.LoadControl()); 
            } 
        }
    }
}
