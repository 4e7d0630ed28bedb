// Stand-in for the Telerik RSS framework: the RSS module's admin panel, registered in
// <telerik><framework><modules> as <add name="Rss" type="Telerik.Framework.Rss.RssModule, Telerik.Stubs"/>
// and shown at Modules.aspx?module=rss (&channel=name for a channel other than the first).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Utilities;
using Telerik.Web;

namespace Telerik.Framework.Rss
{
	/// <summary>The RSS module: lists the channels and edits a channel's settings.</summary>
	public class RssModule : IWebModule
	{
		public string Name
		{
			get { return "Rss"; }
		}

		public string Title
		{
			get { return "RSS"; }
		}

		public ICollection<IToolboxItem> Controls
		{
			get { return null; }
		}

		public Control CreateControlPanel(TemplateControl parent)
		{
			return new RssPanel();
		}

		/// <summary>
		/// Links to the channels' feeds; for the chosen channel its saved settings (view control) and
		/// its settings control with Save.
		/// </summary>
		private class RssPanel : CompositeControl
		{
			private Control settingsControl;

			protected override void CreateChildControls()
			{
				Controls.Clear();
				HttpContext context = HttpContext.Current;
				string channel = context.Request.QueryString["channel"];
				Controls.Add(new LiteralControl("<h2>RSS channels</h2><ul id=\"rssChannels\">"));
				foreach (ProviderSettings item in RssSection.Current.Channels)
				{
					if (string.IsNullOrEmpty(channel))
						channel = item.Name;
					Controls.Add(new LiteralControl(string.Format("<li><a href=\"?module=rss&amp;channel={0}\">{0}</a> <a href=\"{1}\">{1}</a></li>",
						HttpUtility.HtmlEncode(item.Name), HttpUtility.HtmlEncode(VirtualPathUtility.ToAbsolute("~/" + item.Name + ".rss")))));
				}
				Controls.Add(new LiteralControl("</ul>"));
				ProviderSettings config = RssChannels.Config(channel);
				if (config == null)
					return;
				IDictionary<string, string> settings = RssChannels.GetSettings(channel);
				Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(channel) + "</h2>"));
				Control view = (Control)Activator.CreateInstance(TypeResolutionService.ResolveType(config.Parameters["viewControl"], true));
				view.ID = "view";
				((IRssViewControl)view).InitializeSettings(settings);
				Controls.Add(view);
				settingsControl = (Control)Activator.CreateInstance(TypeResolutionService.ResolveType(config.Parameters["settingsControl"], true));
				settingsControl.ID = "settings";
				((IRssSettingsControl)settingsControl).InitSettings(settings);
				Controls.Add(settingsControl);
				Button save = new Button { ID = "save", Text = "Save" };
				save.Click += delegate
				{
					RssChannels.SaveSettings(channel, ((IRssSettingsControl)settingsControl).SaveSettings());
					ChildControlsCreated = false;
				};
				Controls.Add(save);
			}

			protected override HtmlTextWriterTag TagKey
			{
				get { return HtmlTextWriterTag.Div; }
			}

			protected override void OnPreRender(EventArgs e)
			{
				EnsureChildControls();
				base.OnPreRender(e);
			}
		}
	}
}
