/*
 * Renders an anchor whose href is either a fixed URL or, when dynamic linking is on and a page ID
 * is set, the URL of a CMS page looked up at render time. Text, ImageUrl and Target live in view
 * state. The URL, page ID, dynamic flag and culture travel in control state, which is registered
 * during Init. Content is an image built from ImageUrl, child controls parsed from markup, or the
 * Text value, and AddParsedSubObject keeps Text and child controls from existing together.
 */
using System; 
using System.Web; 
using System.Web.UI; 
using System.ComponentModel; 
using System.Security.Permissions;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Web;
using Telerik.Web.UI;

namespace Telerik.Cms.Web.UI
{ 
    /// <summary>
    /// This control is obsolete. Please use Telerik.Cms.Engine.WebControls.DynamicHyperLink instead
    /// </summary>
    [ 
        AspNetHostingPermission(SecurityAction.LinkDemand, Level=AspNetHostingPermissionLevel.Minimal), 
        AspNetHostingPermission(SecurityAction.InheritanceDemand, Level=AspNetHostingPermissionLevel.Minimal), 
        DefaultProperty("Text"), 
        Obsolete("This control is obsolete. Please use Telerik.Cms.Engine.WebControls.DynamicHyperLink instead"),
        ParseChildren(false), 
        ToolboxData("<{0}:DynamicHyperLink runat=\"server\">DynamicHyperLink</{0}:DynamicHyperLink>") 
    ] 
    public class DynamicHyperLink : WebControl
    {
        /// <summary>
        /// Kept in control state rather than view state, so the link destination survives postbacks
        /// even when view state is disabled.
        /// </summary>
        private Guid pageId;
        private string navigateUrl = String.Empty;
        /// <summary>
        /// Defaults to true, so setting PageId alone is enough to make NavigateUrl resolve through
        /// the CMS page.
        /// </summary>
        private bool useAsDynamicLink = true;

        private string cmsPageCulture;
        
        // Methods 
        public DynamicHyperLink() : base(HtmlTextWriterTag.A) {} 
        
        /// <summary>
        /// The disabled attribute is added when the control itself is enabled but IsEnabled is
        /// false, which happens when an ancestor is disabled. Href is emitted only while enabled,
        /// so a disabled link renders without a destination.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer) {
            if (Enabled && !IsEnabled) {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled"); 
            } 
            base.AddAttributesToRender(writer);
            
            string navUrl = NavigateUrl;
            if (navUrl.Length > 0 && IsEnabled) 
            {
                // ResolveClientUrl turns an application-relative value such as ~/news.aspx into a
                // path the browser can follow from the current request.
                string title = this.ResolveClientUrl(navUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, title); 
            } 
            
            string target = Target; 
            if (target.Length > 0) { 
                writer.AddAttribute(HtmlTextWriterAttribute.Target, target); 
            } 
        } 
 
        /// <summary>
        /// A lone literal becomes Text, so inner markup of just Home ends up as Text = "Home". Once
        /// a non-literal child arrives, any Text gathered so far is moved into a LiteralControl
        /// placed ahead of it, which keeps the original order. Every later child is then added as a
        /// control.
        /// </summary>
        protected override void AddParsedSubObject(object obj) { 
            // if children are already being hosted in contained controls, just go straight to the default (add as controls)
            if (HasControls()) 
            { 
                base.AddParsedSubObject(obj); 
            } 
            else 
            { 
                if (obj is LiteralControl) 
                { 
                    Text = ((LiteralControl) obj).Text;
                    return;
                }
                
                // clear all the controls because we are about to host child objects in controls instead
                string text = Text;
                if (text.Length != 0)
                { 
                    // Text is emptied because text and child controls are alternatives here, and
                    // RenderContents uses the controls whenever any exist and no image is set.
                    Text = String.Empty; 
                    base.AddParsedSubObject(new LiteralControl(text));
                } 
                base.AddParsedSubObject(obj);
            } 
        }
 
        /// <summary>
        /// Text is reassigned through its setter, which clears child controls, so a Text value
        /// restored from view state replaces content parsed from markup.
        /// </summary>
        protected override void LoadViewState(object savedState) 
        {
            if (savedState != null) { 
                base.LoadViewState(savedState); 
                string str = (string) ViewState["Text"];
                if (str != null) 
                { 
                    Text = str;
                } 
            }
        } 

        /// <summary>
        /// ImageUrl comes first, then child controls, then Text. With an image, Text becomes its
        /// alternate text and ToolTip its tooltip, so Text is not shown as visible link text.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer) 
        {
            // fall back to plain image if it's provided
            string imageUrl = ImageUrl;
            if (imageUrl.Length > 0) 
            { 
                Image image = new Image(); 
                image.ImageUrl = base.ResolveUrl(imageUrl);
                string toolTip = ToolTip; 
                if (toolTip.Length != 0) 
                {
                    image.ToolTip = toolTip;
                } 
                string text = Text;
                if (text.Length != 0) 
                { 
                    image.AlternateText = text; 
                } 
                image.RenderControl(writer);
            } 
                // otherwise just render inner text of the control 
                // but if none was provided we write out controls (just like HyperLink does)
            else
            {
                if (HasControls())
                {
                    base.RenderContents(writer);
                }
                else 
                { 
                    writer.Write(Text);
                } 
            } 
        }

        [
            Bindable(true), 
            UrlProperty, 
            Category("Appearance"), 
            WebSysDescription("HyperLink_ImageUrl"), 
            DefaultValue(""), 
            Editor("System.Web.UI.Design.ImageUrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))
        ]
        public virtual string ImageUrl 
        {
            get
            {
                // A missing entry reads as an empty string, so callers can test Length without a
                // null check.
                string str = (string) ViewState["ImageUrl"]; 
                if (str != null)
                { 
                    return str; 
                } 
                return string.Empty;
            } 
            set 
            {
                ViewState["ImageUrl"] = value;
            } 
        } 
        
        [Bindable(true), Category("Navigation"), DefaultValue(""), UrlProperty, WebSysDescription("HyperLink_NavigateUrl"), WebEditor("Telerik.Cms.Web.UI.DhlUrlEditor, Telerik.Cms")] 
        public string NavigateUrl 
        {
            get 
            {
            	// The page is fetched on every read with a new CmsManager. External-URL pages
            	// return their stored external address, and any other page returns its default URL
            	// passed through ResolveLanguageUrl. If dynamic linking is off, PageId is empty,
            	// or the lookup yields no ICmsPage, the static value from the setter is returned.
            	if (UseAsDynamicLink && PageId != Guid.Empty)
            	{
                    CmsManager manager = new CmsManager();
                    ICmsPage cmsPage = manager.GetPage(PageId) as ICmsPage;
                    if (cmsPage != null)
            	    {
            	        if (cmsPage.PageType == CmsPageType.ExternalUrl)
            	        {
            	            return cmsPage.ExternalUrl;
            	        }
            	        else
            	        {                      
                            return Telerik.Cms.Web.UrlHelper.ResolveLanguageUrl(cmsPage.DefaultUrl.Url);
            	        }
            	    }
            	} 
            	return navigateUrl;
            }
            set 
            { 
                // Stores only the static fallback, which the getter ignores while a page resolves.
                navigateUrl = value;
            }
        }
        
        [
            Category("Navigation"), 
            WebEditor("Telerik.Cms.Web.UI.DhlIdEditor, Telerik.Cms"), 
            DefaultValue(typeof(Guid), "00000000-0000-0000-0000-000000000000"), 
            TypeConverter("Telerik.Cms.Web.UI.GuidTypeConverter, Telerik.Cms")
        ] 
        public Guid PageId 
        {
            get 
            {
                return this.pageId;
            } 
            set 
            {
                this.pageId = value; 
            }
        }

        [Category("Navigation"), DefaultValue(true)] 
        public bool UseAsDynamicLink 
        {
            get 
            {
                return this.useAsDynamicLink;
            } 
            set 
            {
                this.useAsDynamicLink = value; 
            }
        } 

        [
            Category("Navigation"), 
            DefaultValue(""), 
            WebSysDescription("HyperLink_Target"), 
            TypeConverter(typeof(TargetConverter))
        ] 
        public string Target 
        { 
            get
            {
                string str = (string) ViewState["Target"]; 
                if (str != null)
                { 
                    return str; 
                } 
                return string.Empty;
            } 
            set 
            {
                ViewState["Target"] = value;
            } 
        } 

        [
            Bindable(true), 
            Category("Navigation"), 
            DefaultValue(""), 
            Localizable(true), 
            PersistenceMode(PersistenceMode.InnerDefaultProperty), 
            WebSysDescription("HyperLink_Text")
        ] 
        public virtual string Text 
        {
            get 
            {
                object obj = this.ViewState["Text"];
                if (obj != null) 
                {
                    return (string) obj;
                } 
                return string.Empty;
            }
            set 
            { 
                // Assigning Text drops any child controls, which keeps the text-or-controls state
                // that AddParsedSubObject relies on.
                if (this.HasControls())
                {
                    this.Controls.Clear();
                }
                this.ViewState["Text"] = value;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                // Registration makes the page call SaveControlState and LoadControlState for this
                // control on postbacks.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // Array positions must match SaveControlState: 0 is the URL, 1 the page ID, 2 the
                // dynamic flag and 3 the culture. A new field has to be appended at the same index
                // in both methods.
                object[] state = (object[]) savedState;
                navigateUrl = (string)state[0];
                pageId = (Guid)state[1];
                useAsDynamicLink = (bool)state[2];
                cmsPageCulture = (string)state[3];
            }
        }

        protected override object SaveControlState()
        {
            return new object[] {
                navigateUrl,
                pageId, 
                useAsDynamicLink, 
                cmsPageCulture
            };
        }
    }
}
