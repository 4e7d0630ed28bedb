/*
 * Represents one URL row inside a UrlFields list. It is a naming and data-item container around an
 * ICmsUrl entry, its position and its parent. DataBind finds the row's template controls by ID and
 * fills them: the URL text, the default-URL button or label, and the redirect checkbox, using the
 * parent's default and focus indexes. A "Delete" command bubbling up from a child is turned into
 * this control's Command event, with UrlFieldCommandEventArgs identifying the row.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms;

namespace Telerik.Cms.Web.UI
{
    public class UrlField : Control, IDataItemContainer, INamingContainer
    {
        /// <summary>
        /// The parent supplies DefaultUrlIndex and UrlIndexToFocus, which DataBind compares with
        /// this row's index.
        /// </summary>
        private UrlFields parent;
        private int index;
        private Telerik.Cms.ICmsUrl data;

        private ITextControl urlText;
        private IButtonControl setDefaultButton;
        private ITextControl defaultLabel;
        private IButtonControl deleteButton;
        private ICheckBoxControl redirect;

        public UrlField(UrlFields parent, int index, Telerik.Cms.ICmsUrl data)
            : base()
        {
            this.parent = parent;
            this.index = index;
            this.data = data;
        }

        #region IDataItemControl Members

        public Telerik.Cms.ICmsUrl DataItem
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        object IDataItemContainer.DataItem
        {
            get
            {
                return this.data;
            }
        }

        public int DataItemIndex
        {
            get
            {
                return this.index;
            }
        }

        /// <summary>
        /// The display index is the same as the data item index.
        /// </summary>
        int IDataItemContainer.DisplayIndex
        {
            get
            {
                return this.index;
            }
        }

        #endregion IDataItemContainer Members

        /// <summary>
        /// The base binding runs first, then the children are filled. An empty Url only focuses the
        /// text box. Otherwise the text is the Url plus "?" and the query string when one exists,
        /// so "/products" with "id=5" becomes "/products?id=5".
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
            if (this.UrlTextControl != null)
            {
                if (string.IsNullOrEmpty(this.data.Url))
                {
                    ((Control)this.UrlTextControl).Focus();
                }
                else
                {
                    // A negative UrlIndexToFocus means no row takes focus.
                    if (this.parent.UrlIndexToFocus >= 0 && this.parent.UrlIndexToFocus == this.index)
                    {
                        ((Control)this.UrlTextControl).Focus();
                    }
                    this.UrlTextControl.Text = this.data.Url;
                    if (!string.IsNullOrEmpty(this.data.QueryString))
                    {
                        this.UrlTextControl.Text += "?" + this.data.QueryString;
                    }
                }

                // Only the default row shows the label and hides the button and checkbox. Other
                // rows get a SetDefaultUrl command whose argument is the row index as text.
                if (this.ChangeDefaultSupported)
                {
                    if (this.parent.DefaultUrlIndex == this.index)
                    {
                        ((Control)this.setDefaultButton).Visible = false;
                        ((Control)this.defaultLabel).Visible = true;
                        if (this.RedirectCheckBox != null)
                        {
                            ((Control)this.RedirectCheckBox).Visible = false;
                        }
                    }
                    else
                    {
                        ((Control)this.setDefaultButton).Visible = true;
                        ((Control)this.defaultLabel).Visible = false;
                        this.setDefaultButton.CommandName = "SetDefaultUrl";
                        this.setDefaultButton.CommandArgument = this.index.ToString();
                        if (this.RedirectCheckBox != null)
                        {
                            ((Control)this.RedirectCheckBox).Visible = true;
                        }
                    }
                }
                // The checked state follows the data even when the checkbox is hidden.
                if (this.RedirectCheckBox != null)
                {
                    this.RedirectCheckBox.Checked = this.data.Redirect;
                }
            }
        }

        /// <summary>
        /// Returns the text box content, which after binding includes any query string, or an empty
        /// string when the row has no "UrlText" control.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.UrlTextControl != null)
                {
                    return this.UrlTextControl.Text;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The lookup is cached once it succeeds. Until then each access searches again.
        /// </summary>
        internal ICheckBoxControl RedirectCheckBox
        {
            get
            {
                if (this.redirect == null)
                {
                    this.redirect = this.FindControl("Redirect") as ICheckBoxControl;
                }
                return this.redirect;
            }
        }

        internal ITextControl UrlTextControl
        {
            get
            {
                if (this.urlText == null)
                {
                    this.urlText = this.FindControl("UrlText") as ITextControl;
                }
                return this.urlText;
            }
        }

        /// <summary>
        /// Looks both controls up on every access and stores them in fields, which DataBind then
        /// uses. It is true only when both are found.
        /// </summary>
        private bool ChangeDefaultSupported
        {
            get
            {
                this.setDefaultButton = this.FindControl("SetDefault") as IButtonControl;
                this.defaultLabel = this.FindControl("DefaultLabel") as ITextControl;
                return this.setDefaultButton != null && this.defaultLabel != null;
            }
        }

        public IButtonControl DeleteButton
        {
            get
            {
                if (this.deleteButton == null)
                {
                    this.deleteButton = this.FindControl("DeleteButton") as IButtonControl;
                }
                return this.deleteButton;
            }
        }

        /// <summary>
        /// Only "Delete" commands are handled and stopped here. Returning false lets every other
        /// command keep bubbling to the parent.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            if (args is CommandEventArgs)
            {
                if (((CommandEventArgs)args).CommandName == "Delete")
                {
                    this.OnCommand(new UrlFieldCommandEventArgs(this, source, ((CommandEventArgs)args)));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The event is raised only when there are subscribers.
        /// </summary>
        protected void OnCommand(UrlFieldCommandEventArgs e)
        {
            if (Command != null)
            {
                Command(this, e);
            }
        }

        public event EventHandler<UrlFieldCommandEventArgs> Command;
    }
}
