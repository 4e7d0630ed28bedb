using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Represents CMS content zone placeholder
    /// </summary>
    public class ZoneDesigner : CompositeControl
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the text of the placeholder
        /// </summary>
        [Category("Appearance"), Localizable(true), Bindable(true), DefaultValue("")]
        public string Text
        {
            get
            {
                // A missing ViewState entry reads as an empty string, so callers never see null.
                string text = (string)this.ViewState["Text"];
                if (text != null)
                    return text;
                return string.Empty;
            }
            set
            {
                this.ViewState["Text"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the relevant placeholder control in the ASPX
        /// </summary>
        [Category("Misc"), Localizable(true), Bindable(true), DefaultValue("")]
        public string PlaceHolderId
        {
            get
            {
                // A missing ViewState entry reads as an empty string, so callers never see null.
                string placeholderId = (string)this.ViewState["PlaceHolderId"];
                if (placeholderId != null)
                    return placeholderId;
                return string.Empty;
            }
            set
            {
                this.ViewState["PlaceHolderId"] = value;
            }
        }

        /// <summary>
        /// Gets the list of the master page placeholder contents
        /// </summary>
        public List<Control> MasterControls
        {
            get
            {
                // Created on first read so the field stays null until something is added; the null
                // checks elsewhere depend on that.
                if (this.masterControls == null)
                    this.masterControls = new List<Control>();
                return this.masterControls;
            }
        }

        /// <summary>
        /// Adds a CMS control to the placeholder
        /// </summary>
        /// <param name="item">The control to add</param>
        public void AddControl(ICmsWebControl item)
        {
            this.cmsControls.Add(item);
        }

        /// <summary>
        /// Adds a generic control to the master placeholder
        /// </summary>
        /// <param name="item">The control to add</param>
        public void AddControl(Control item)
        {
            this.MasterControls.Add(item);
        }
        #endregion

        /// <summary>
        /// Register a handler for the ControlDeleting event
        /// </summary>
        public event EventHandler<ControlDeletingEventArgs> ControlDeleting;

        // Fields containing the controls to draw in the placeholder

        /// <summary>
        /// The list with the controls contained in the placeholder
        /// </summary>
        private List<ICmsWebControl> cmsControls = new List<ICmsWebControl>();

        /// <summary>
        /// The list with the controls contained in the related placeholder in the master page
        /// </summary>
        private List<Control> masterControls;

        // Methods

        /// <summary>
        /// Specifies the tag key
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Defines the class of the placeholder
        /// </summary>
        /// <param name="writer"></param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);

            string className = string.Empty;
            // If any content has been added by Sitefinity or the master page already has content
            if (this.cmsControls.Count != 0 
                || this.masterControls != null &&  this.masterControls.Count != 0 && !ContainsEmptyLiteralsOnly(this.masterControls))
            {
                className = "ZoneDesignerFull";
            }
            else
            {
                className = "ZoneDesigner";
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
        }

        /// <summary>
        /// Returns true for an empty list, and false as soon as any control is not a
        /// whitespace-only LiteralControl; callers check Count first.
        /// </summary>
        private bool ContainsEmptyLiteralsOnly(List<Control> controls)
        {
            foreach (Control c in controls)
            {
                if (c is LiteralControl && string.IsNullOrEmpty((c as LiteralControl).Text.Trim()))
                    continue;
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Build the child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first keeps the header, content holder and designers from being added twice
            // when child controls are rebuilt.
            this.Controls.Clear();

            HtmlGenericControl zoneName = new HtmlGenericControl("div");
            zoneName.Attributes.Add("class", "ZoneName");
            this.Controls.Add(zoneName);

            HtmlGenericControl text = new HtmlGenericControl("h3");
            text.InnerText = this.Text;
            zoneName.Controls.Add(text);

            // add content holder where controls will be added
            HtmlGenericControl contentHolder = new HtmlGenericControl("div");
            // The content holder's id is the zone's display text, so two zones with the same Text
            // render duplicate ids.
            contentHolder.Attributes.Add("id", this.Text);
            // Zone's own controls win: "ContentArea"; else real master content gives
            // "ContentAreaTempt"; else "ContentAreaEmpty".
            if (this.cmsControls.Count == 0)
            {
                if (this.masterControls != null &&  this.masterControls.Count != 0 && !ContainsEmptyLiteralsOnly(this.masterControls))
                {
                    contentHolder.Attributes.Add("class", "ContentAreaTempt");

                }
                else
                {
                    contentHolder.Attributes.Add("class", "ContentAreaEmpty");
                }
            }
            else
            {
                contentHolder.Attributes.Add("class", "ContentArea");
            }
            this.Controls.Add(contentHolder);

            // if the master page has a placeholder with controls, render it
            if (masterControls != null)
            {
                // Master controls are moved under the content holder, so they render before any
                // CMS control designer.
                foreach (Control c in masterControls)
                {
                    contentHolder.Controls.Add(c);
                }
            }
            bool masterControlsEmpty = false;
            // Same test as the CSS class choice: null, no items, or whitespace literals only all
            // count as empty.
            if (this.masterControls == null || (this.masterControls != null && (this.masterControls.Count == 0 || (ContainsEmptyLiteralsOnly(this.masterControls)))))
                masterControlsEmpty = true;

            if (this.cmsControls.Count == 0)
            {
                // The "add controls" hint appears only when neither the zone nor the master
                // placeholder has visible content.
                if (masterControlsEmpty)
                {
                    HtmlGenericControl info = new HtmlGenericControl("p");

                    info.Controls.Add(new LiteralControl(Messages.AddControlsFromHere));
                    contentHolder.Controls.Add(info);
                }
            }
            // draw the controls

            foreach (ICmsWebControl item in this.cmsControls)
            {
                // Each designer's delete event is relayed through this zone, so subscribers see
                // the zone as sender.
                ControlDesigner designer = new ControlDesigner(item);
                designer.ControlDeleting += new EventHandler<ControlDeletingEventArgs>(designer_ControlDeleting);
                contentHolder.Controls.Add(designer);
            }
        }

        /// <summary>
        /// Checks if there are any nested master pages
        /// </summary>
        /// <param name="controls"></param>
        /// <returns></returns>
        private bool IsNested(List<Control> controls)
        {
            bool isNested = false;
            if (controls != null)
            {
                foreach (Control c in controls)
                {
                    if (c is ContentPlaceHolder)
                    {
                        isNested = true;
                        break;
                    }
                }
            }
            return isNested;
        }

        /// <summary>
        /// Translates the ControlDeleting event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void designer_ControlDeleting(object sender, ControlDeletingEventArgs e)
        {
            // Copying to a local is not done, so the null check and the call read the field twice.
            if (this.ControlDeleting != null)
                this.ControlDeleting(this, e);
        }
    }

}
