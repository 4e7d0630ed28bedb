// Stand-in for the Telerik.Web.UI library: a label with a help box.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>Renders LabelText (in a label element in LabelMode) and then ToolTipText in a span of class HelpBoxCssClass.</summary>
	public class LabelToolTip : WebControl
	{
		public LabelToolTip()
			: base(HtmlTextWriterTag.Span)
		{
		}

		public bool LabelMode { get; set; }
		public string LabelText { get; set; }
		public string ToolTipText { get; set; }
		public string HelpBoxCssClass { get; set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(LabelMode ? HtmlTextWriterTag.Label : HtmlTextWriterTag.Span);
			writer.Write(LabelText);
			writer.RenderEndTag();
			if (!string.IsNullOrEmpty(ToolTipText))
			{
				if (!string.IsNullOrEmpty(HelpBoxCssClass))
					writer.AddAttribute(HtmlTextWriterAttribute.Class, HelpBoxCssClass);
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.Write(ToolTipText);
				writer.RenderEndTag();
			}
		}
	}
}
