// Stand-in for the Telerik.Web.UI library: dialog windows holding an iframe, opened from client script.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	[Flags]
	public enum WindowBehaviors
	{
		None = 0,
		Minimize = 1,
		Close = 2,
		Maximize = 4,
		Reload = 8
	}

	/// <summary>Holds RadWindows; its OnClientShow and VisibleOnPageLoad apply to all of them.</summary>
	public class RadWindowManager : WebControl
	{
		public RadWindowManager()
			: base(HtmlTextWriterTag.Div)
		{
		}

		public ControlCollection Windows
		{
			get { return Controls; }
		}

		public bool EnableEmbeddedSkins { get; set; }
		public string Skin { get; set; }
		public bool VisibleOnPageLoad { get; set; }
		/// <summary>Kept for callers; every radopen sets the frame's address again, which reloads it.</summary>
		public bool ReloadOnShow { get; set; }
		/// <summary>Client function called with the window each time one is shown.</summary>
		public string OnClientShow { get; set; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientEvents.Register(Page);
		}
	}

	/// <summary>
	/// A fixed-position div with a title bar and an iframe named after the window's ID. It is hidden
	/// until client script calls radopen(url, ID).
	/// </summary>
	public class RadWindow : WebControl
	{
		public RadWindow()
			: base(HtmlTextWriterTag.Div)
		{
		}

		public WindowBehaviors Behaviors { get; set; }
		public string Title { get; set; }
		/// <summary>Kept for callers; the window does not block the page behind it.</summary>
		public bool Modal { get; set; }
		/// <summary>Kept for callers; the frame shows its content as it loads.</summary>
		public bool ShowContentDuringLoad { get; set; }
		public bool EnableEmbeddedSkins { get; set; }
		public string Skin { get; set; }
		/// <summary>Client function called with the window when it closes.</summary>
		public string OnClientClose { get; set; }

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			RadWindowManager manager = Parent as RadWindowManager;
			writer.AddAttribute("data-window", ID);
			if (!string.IsNullOrEmpty(OnClientClose))
				writer.AddAttribute("data-onclose", OnClientClose);
			if (manager != null && !string.IsNullOrEmpty(manager.OnClientShow))
				writer.AddAttribute("data-onshow", manager.OnClientShow);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, manager != null && manager.VisibleOnPageLoad ? "block" : "none");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "fixed");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Top, "5%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Left, "5%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "3000");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#fff");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderBeginTag(HtmlTextWriterTag.Em);
			writer.Write(Title);
			writer.RenderEndTag();
			if ((Behaviors & WindowBehaviors.Reload) != 0)
				RenderCommand(writer, "var f=webUI_window(this.parentNode.parentNode).get_contentFrame();f.src=f.src;", "&#8635;");
			if ((Behaviors & WindowBehaviors.Close) != 0)
				RenderCommand(writer, "webUI_window(this.parentNode.parentNode).close();", "&#215;");
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Name, ID);
			writer.AddAttribute("frameborder", "0");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "95%");
			writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
			writer.RenderEndTag();
		}

		private static void RenderCommand(HtmlTextWriter writer, string script, string text)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, script + "return false;");
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.Write(text);
			writer.RenderEndTag();
		}
	}
}
