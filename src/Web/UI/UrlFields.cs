/*
 * Edits the URLs of a CMS page as an ordered list, with one templated UrlField per URL inside an
 * li element. The fields act as the working copy: adding, deleting or changing the default builds
 * a fresh data source from their current text with GetURLs and rebinds, so text typed so far
 * survives. The default URL's position is kept in control state, so it persists even when view
 * state is off. Populate loads a page; Update writes the fields back to the page, matching URLs by
 * text, and reports whether any new URL was left out because it already resolves.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using Telerik.Cms.Web;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData("<{0}:UrlFields runat=server></{0}:UrlFields>")]
    public class UrlFields : CompositeDataBoundControl
    {
        /// <summary>
        /// Filled by CreateChildControls in display order, so an item's DataItemIndex equals its
        /// position here when it is created.
        /// </summary>
        private List<UrlField> fields;
        private PageProperties parent;
        private ITemplate itemTemplate;
        /// <summary>
        /// Index of the row to focus after a default change; -1 means none.
        /// </summary>
        private int urlIndexToFocus = -1;
        /// <summary>
        /// Position of the default URL among the fields, or -1 for no default; GetURLs remaps it to
        /// the position in the list it builds.
        /// </summary>
        private short defaultUrlIndex = -1;
		
        public UrlFields()
		{
        }

        public void Initialize(PageProperties parent)
        {
            this.parent = parent;
        }
        
        public short DefaultUrlIndex
        {
            get { return this.defaultUrlIndex; }
            set 
            {
                // The rebind below compacts the list and remaps defaultUrlIndex, so the stored
                // value can shrink: 2 becomes 1 when the row at 1 is blank.
                if (this.defaultUrlIndex != value)
                {
                    this.urlIndexToFocus = value;
                    this.defaultUrlIndex = value; 
                    this.DataSource = GetURLs();
                    this.DataBind();
                }
            }
        }

        internal int UrlIndexToFocus
        {
            get { return this.urlIndexToFocus; }
		}
		
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Ol; }
        }

        [TemplateContainer(typeof(UrlField))]
        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue((string)null)]
        public virtual ITemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set { this.itemTemplate = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Only the default index goes into control state; the base data bound control rebuilds the
        /// rows.
        /// </summary>
        protected override Object SaveControlState()
		{
            return this.defaultUrlIndex;
    	}

        protected override void LoadControlState(Object savedState)
        {
            this.defaultUrlIndex = (short)savedState;
        }

        /// <summary>
        /// On a data bind, dataSource holds ICmsUrl items; on a postback, the base control passes
        /// null items, as many as the count returned here last time, so the rows exist before their
        /// posted values load.
        /// </summary>
        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            fields = new List<UrlField>();
            if (dataSource != null)
            {
                IEnumerator enumerator = dataSource.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // The cast lets null through, which is what postback recreation supplies.
                    UrlField item = new UrlField(this, fields.Count, (ICmsUrl)enumerator.Current);
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    Controls.Add(li);
                    li.Controls.Add(item);

                    // When no template was given, falls back to the built-in layout of radio
                    // button, label and text box.
                    if (this.itemTemplate == null)
                    {
                        this.itemTemplate = new DefaultItemTemplate();
                    }

                    itemTemplate.InstantiateIn(item);
                    if (dataBinding)
                    {
                        // Binding evaluates the row's expressions against its data item, and the
                        // item is then cleared.
                        item.DataBind();
                        item.DataItem = null;
                    }
                    fields.Add(item);
                    // Every row's commands arrive in item_Command.
                    item.Command += new EventHandler<UrlFieldCommandEventArgs>(item_Command);
                }
            }
            return fields.Count;
        }

        private void item_Command(object sender, UrlFieldCommandEventArgs e)
        {
            if (e.CommandName.Equals("Delete"))
            {
                // Removing the row before GetURLs keeps the deleted URL out of the rebuilt list;
                // if it was the default, no remaining row maps to it and the default becomes -1.
                this.fields.RemoveAt(e.Item.DataItemIndex);
                this.DataSource = GetURLs();
                this.DataBind();
            }
        }

        public void AddNewUrl()
        {
            // Blank rows are dropped here, so after rebinding only the newly added row is empty.
            List<CmsUrlDummy> urls = GetURLs();
            CmsUrlDummy newUrl = new CmsUrlDummy();
            urls.Add(newUrl);

            this.DataSource = urls;
            this.DataBind();
        }

        private List<CmsUrlDummy> GetURLs()
        {
            return GetURLs(true);
        }

        /// <summary>
        /// Builds detached URL items from the fields' text, skipping blank rows when checkForEmpty
        /// is set. Example: texts "a", "", "c?x=1" with default 2 give two items, the second being
        /// "c" with query "x=1" and Ordinal 2, and the default becomes 1.
        /// </summary>
        private List<CmsUrlDummy> GetURLs(bool checkForEmpty)
        {
            List<CmsUrlDummy> urls = new List<CmsUrlDummy>();
            if (this.fields != null)
            {
                short newDefaultIndex = -1;
                foreach (UrlField field in this.fields)
                {
                    if (checkForEmpty && field.Text == string.Empty)
                    {
                        if (this.defaultUrlIndex == field.DataItemIndex)
                            this.defaultUrlIndex = -1;
                        continue;
                    }

                    CmsUrlDummy url = new CmsUrlDummy();
                    // Text before the first '?' becomes the URL and the next segment the query
                    // string; without a '?', the item keeps its empty query string.
                    string[] parts = field.Text.Split(new char[]{'?'});
                    url.Url = parts[0];
                    if (parts.Length > 1)
                    {
                        url.QueryString = parts[1];
                    }
                    // Ordinal keeps the row's original position, not its place in the compacted
                    // list.
                    url.Ordinal = (short)field.DataItemIndex;
                    url.Redirect = field.RedirectCheckBox.Checked;
                    if (this.defaultUrlIndex == field.DataItemIndex)
                        newDefaultIndex = (short)urls.Count;
                    urls.Add(url);
                }
                // Assigned even when the default row was skipped, which leaves -1.
                this.defaultUrlIndex = newDefaultIndex;
            }

            return urls;
        }

        public void Populate(ICmsPage page)
        {
            // Taken from the page, so it indexes the list that page.GetUrls() returns.
            this.defaultUrlIndex = page.DefaultUrlIndex;
            this.DataSource = page.GetUrls();
            this.DataBind();
        }

        public bool Update(ICmsPage page)
        {
            // Recreates the rows from the postback so that GetURLs reads the submitted text.
            EnsureChildControls();

            // Paste the items in the list
            IList<ICmsUrl> tempPageUrls = page.GetUrls();
            // Working copy of the page's URLs: entries matched below are removed from it, and
            // whatever remains is deleted from the page.
            List<ICmsUrl> temp = new List<ICmsUrl>(tempPageUrls);

            bool doNotCheck = true;
            List<CmsUrlDummy> newUrls = this.GetURLs();
            foreach (CmsUrlDummy newUrl in newUrls)
            {
                bool pageUpdated = false;
                foreach (ICmsUrl existingUrl in temp)
                {
                    // Matching ignores case and compares only the path; the query string, ordinal
                    // and redirect flag are then copied onto the existing URL.
                    if (existingUrl.Url.Equals(newUrl.Url, StringComparison.OrdinalIgnoreCase))
                    {
                        pageUpdated = true;
                        existingUrl.QueryString = newUrl.QueryString;
                        existingUrl.Ordinal = newUrl.Ordinal;
                        existingUrl.Redirect = newUrl.Redirect;
                        // The break is required, because continuing the foreach after removing
                        // from temp would throw.
                        temp.Remove(existingUrl);
                        break;
                    }
                }

                if (!pageUpdated)
                {
                    // A new URL that already resolves in the site is not added; the caller learns
                    // this from a false result, and a default pointing at that URL is cleared.
                    ICmsUrlContext context = UrlHelper.GetUrl(this.ResolveUrl(newUrl.Url).ToLower(), true);

                    if (context != null)
                    {
                        doNotCheck = false;

                        // GetURLs has already remapped defaultUrlIndex, so it is compared with the
                        // position in newUrls.
                        if (this.defaultUrlIndex == newUrls.IndexOf(newUrl))
                        {
                            this.defaultUrlIndex = -1;
                        }
                    }
                    else
                    {
                        ICmsUrl url = page.AddUrl(newUrl.Url, newUrl.QueryString);
                        url.Redirect = newUrl.Redirect;
                    }
                }
            }

            // URLs that no longer appear in the fields are removed from the page.
            foreach (ICmsUrl item in temp)
            {
                page.DeleteUrl(item);
            }

            // Clears a default index that points past the page's remaining URLs, for example when
            // skipped URLs shortened the list.
            if (this.defaultUrlIndex >= page.Urls.Count)
                this.defaultUrlIndex = -1;

            page.DefaultUrlIndex = this.defaultUrlIndex;

            // True when every new URL was either matched to an existing one or added.
            return doNotCheck;
        }

        /// <summary>
        /// In-memory ICmsUrl that serves as the rows' data item and as the detached form read back
        /// from them; it belongs to no page and has empty IDs.
        /// </summary>
        internal class CmsUrlDummy : ICmsUrl
        {
            private short ordinal;
            private string url;
            private string queryString;
            private bool redirect;

            public CmsUrlDummy() : this(String.Empty, String.Empty)
            {
            }

            public CmsUrlDummy(string url, string queryString)
            {
                this.url = url;
                this.queryString = queryString;
            }

            public short Ordinal
            {
                get { return this.ordinal; }
                set { this.ordinal = value; }
            }

            public ICmsPage Page
            {
                get { return null; }
            }

            public Guid PageID
            {
                get { return Guid.Empty; }
            }

            public string QueryString
            {
                get { return this.queryString; }
                set { this.queryString = value; }
            }

            public string Url
            {
                get { return this.url; }
                set { this.url = value; }
            }

            public Guid ID
            {
                get { return Guid.Empty; }
            }

            public bool Redirect
            {
                get
                {
                    return this.redirect;
                }
                set
                {
                    this.redirect = value;
                }
            }
        }

        private class DefaultItemDefaultTemplate : ITemplate
        {
            void ITemplate.InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// Builds one row: a radio button in the shared group "Check", a label showing the
        /// application's base address, and the text box "UrlText" that holds the URL.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            void ITemplate.InstantiateIn(Control container)
            {
                RadioButton check = new RadioButton();
                check.ID = "Check";
                check.GroupName = "Check";
                container.Controls.Add(check);

                FieldLabel appPath = new FieldLabel();
                appPath.Text = this.GetFullAppPath();
                container.Controls.Add(appPath);

                TextBox textBox = new TextBox();
                textBox.ID = "UrlText";
                container.Controls.Add(textBox);
                
            }

            #region private string GetFullAppPath()
            /// <summary>
            /// Builds the address from the current request with an http scheme, adding ":port" only
            /// when the port is not 80 and ensuring a trailing slash; for example, port 8080 and
            /// application path "/app" end in ":8080/app/".
            /// </summary>
            private string GetFullAppPath()
            {
                int port = HttpContext.Current.Request.Url.Port;
                string appPath = "http://" + HttpContext.Current.Request.Url.Host + (port != 80 ? ":" + port.ToString() : string.Empty) + HttpContext.Current.Request.ApplicationPath;
                if (!appPath.EndsWith("/"))
                    appPath += "/";
                return appPath;
            }
            #endregion
        }
    }
}
