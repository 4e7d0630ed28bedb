// Stand-in for the Telerik search library: the search module, registered twice in web.config:
//   in <telerik><framework><modules> (name "Search", with the client and its settings, see
//   SearchService), which shows its admin panel at Modules.aspx?module=search, and in
//   <system.web><httpModules> (<add name="Search" type="Telerik.Framework.Search.SearchModule, Telerik.Stubs"/>),
//   which starts the service with the site, so the client's Index event is heard from the first request on.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Utilities;
using Telerik.Web;

namespace Telerik.Framework.Search
{
	/// <summary>The search module: starts the search service and gives its admin panel.</summary>
	public class SearchModule : IWebModule, IHttpModule
	{
		public const string ModuleName = "Search";

		public string Name
		{
			get { return ModuleName; }
		}

		public string Title
		{
			get { return "Search"; }
		}

		public ICollection<IToolboxItem> Controls
		{
			get { return null; }
		}

		public Control CreateControlPanel(TemplateControl parent)
		{
			return new SearchPanel();
		}

		void IHttpModule.Init(HttpApplication application)
		{
			if (SearchService.Config != null)
				application.BeginRequest += delegate { SearchService.Start(); };
		}

		void IHttpModule.Dispose()
		{
		}

		/// <summary>
		/// The saved settings (the client's view control), the client's settings control with Save,
		/// a button for a full run, a word query and the list of indexed URLs.
		/// </summary>
		private class SearchPanel : CompositeControl
		{
			private Control settingsControl;
			private TextBox query;
			private IList<string> results;

			protected override void CreateChildControls()
			{
				Controls.Clear();
				IDictionary<string, string> settings = SearchService.Settings;
				Controls.Add(new LiteralControl("<h2>Search index settings</h2>"));
				Control view = Create("viewControl");
				view.ID = "view";
				((ISearchViewControl)view).InitializeSettings(settings);
				Controls.Add(view);
				settingsControl = Create("settingsControl");
				settingsControl.ID = "settings";
				((ISettingsControl)settingsControl).InitSettings(settings);
				Controls.Add(settingsControl);
				AddButton("save", "Save settings", delegate
				{
					SearchService.SaveSettings(((ISettingsControl)settingsControl).GetSettings());
					ChildControlsCreated = false;
				});
				AddButton("index", "Index all pages", delegate { SearchService.FullRun(); });
				Controls.Add(new LiteralControl("<h2>Search</h2>"));
				query = new TextBox { ID = "query" };
				Controls.Add(query);
				AddButton("find", "Find", delegate { results = SearchService.Query(query.Text); });
			}

			private Control Create(string key)
			{
				return (Control)Activator.CreateInstance(TypeResolutionService.ResolveType(SearchService.Config.Parameters[key], true));
			}

			private void AddButton(string id, string text, EventHandler click)
			{
				Button button = new Button { ID = id, Text = text };
				button.Click += click;
				Controls.Add(button);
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

			protected override void RenderContents(HtmlTextWriter writer)
			{
				base.RenderContents(writer);
				if (results != null)
				{
					writer.Write("<ul id=\"searchResults\">");
					foreach (string url in results)
						writer.Write("<li><a href=\"{0}\">{0}</a></li>", HttpUtility.HtmlEncode(url));
					writer.Write("</ul>");
				}
				writer.Write("<h2>Index</h2><table id=\"searchIndex\"><tr><th>URL</th><th>Words</th></tr>");
				foreach (KeyValuePair<string, int> entry in SearchService.Entries)
					writer.Write("<tr><td>{0}</td><td>{1}</td></tr>", HttpUtility.HtmlEncode(entry.Key), entry.Value);
				writer.Write("</table>");
			}
		}
	}
}
