/*
 * Describes the meta header tag: name and http-equiv attributes with fixed value lists, plus free
 * content and scheme attributes.
 */
using System.Web;

namespace Telerik.Cms.Web.UI
{
    internal class MetaTagDescriptor : TagDescriptor
    {
        public override string Name
        {
            get { return "meta"; }
        }
       
        protected override void AddAttributes()
		{ 
		    // Name  
		    this.AddAttibute(new HeaderTagAttribute("name", "author", "description", "keywords", "generator", 
				"revised", "ResourceType", "ProductId", "ForumId", "CodeLibraryId", "KbCategoryId",
				"verify-v1", "ROBOTS"));
    
		    // HTTP-EQUIV
		    this.AddAttibute(new HeaderTagAttribute("content")); 
            this.AddAttibute(new HeaderTagAttribute("http-equiv", "content-type", "expires", "refresh", "set-cookie"));
		    this.AddAttibute(new HeaderTagAttribute("scheme")); 
		}

		public override IHeaderControl CreateHeaderControl()
		{
			// Returns null where the base class would return a new dummy.
			return null;
		}

		public override System.Web.UI.HtmlControls.HtmlControl CreateHtmlControl()
		{
			// An HtmlMeta control is created in place of the generic element the base class would
			// build.
			return new System.Web.UI.HtmlControls.HtmlMeta();
		}
	}
}
