/*
 * Describes the HTML link element for header tag editing. It registers the attributes a link tag
 * may carry, giving value lists to the enumerable ones, and creates an HtmlLink as its HTML
 * control while offering no header control.
 */
namespace Telerik.Cms.Web.UI
{
	using System.Web.UI.HtmlControls;
    using Telerik.Cms;

	internal class LinkTagDescriptor : TagDescriptor
	{
		public override string Name
		{
			get { return "link"; }
		}

		#region Methods

		protected override void AddAttributes()
		{
			// An attribute built with a value array gets HasPredifinedValues true, while href,
			// title, hreflang and charset are registered without one and take free text.
			AddAttibute(new HeaderTagAttribute("type", new string[] { "text/css", "text/javascript", "image/gif" }));
			AddAttibute(new HeaderTagAttribute("href"));
			AddAttibute(new HeaderTagAttribute("rel", new string[] { "alternate", "appendix", "bookmark", "chapter", "contents", "copyright", "glossary", "help", "home", "index", "next", "prev", "section", "start", "stylesheet", "subsection" }));
			AddAttibute(new HeaderTagAttribute("title"));
			AddAttibute(new HeaderTagAttribute("hreflang"));
			AddAttibute(new HeaderTagAttribute("charset"));
			AddAttibute(new HeaderTagAttribute("media", new string[] { "screen", "tty", "tv", "projection", "handheld", "print", "braille", "aural", "all" }));
			// rev is given the same link type list as rel.
			AddAttibute(new HeaderTagAttribute("rev", new string[] { "alternate", "appendix", "bookmark", "chapter", "contents", "copyright", "glossary", "help", "home", "index", "next", "prev", "section", "start", "stylesheet", "subsection" }));
			AddAttibute(new HeaderTagAttribute("target", new string[] { "_blank", "_parent", "_self", "_top" }));
		}

		/// <summary>
		/// Link tags have no IHeaderControl, so callers of this descriptor must handle a null
		/// result.
		/// </summary>
		public override IHeaderControl CreateHeaderControl()
		{
			return null;
		}

		public override HtmlControl CreateHtmlControl()
		{
            return new HtmlLink();
		}

		#endregion
	}
}
