// Stand-in for the Telerik.Web.UI library: a row of tabs that post back and switch a RadMultiPage.
using System;
using System.Collections.ObjectModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	public enum TabStripAlign
	{
		Left,
		Right
	}

	public delegate void RadTabStripEventHandler(object sender, RadTabStripEventArgs e);

	public class RadTabStripEventArgs : EventArgs
	{
		public RadTabStripEventArgs(RadTab tab)
		{
			Tab = tab;
		}

		public RadTab Tab { get; private set; }
	}

	/// <summary>A tab; Style and CssClass go on its link.</summary>
	public class RadTab : ControlItem
	{
		internal RadTabStrip Owner;

		public RadTab()
		{
		}

		public RadTab(string text)
		{
			Text = text;
		}

		/// <summary>The tab's position in its strip, or -1.</summary>
		public int Index
		{
			get { return Owner == null ? -1 : Owner.Tabs.IndexOf(this); }
		}
	}

	public class RadTabCollection : Collection<RadTab>
	{
		private readonly RadTabStrip owner;

		internal RadTabCollection(RadTabStrip owner)
		{
			this.owner = owner;
		}

		protected override void InsertItem(int index, RadTab item)
		{
			item.Owner = owner;
			base.InsertItem(index, item);
		}
	}

	/// <summary>
	/// Tabs rendered as a list of postback links. A click selects the tab, selects the page view of
	/// the same index in the RadMultiPage named by MultiPageID, and raises TabClick.
	/// </summary>
	public class RadTabStrip : WebControl, IPostBackEventHandler
	{
		public RadTabStrip()
			: base(HtmlTextWriterTag.Div)
		{
			Tabs = new RadTabCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadTabCollection Tabs { get; private set; }
		public string MultiPageID { get; set; }
		/// <summary>Kept for callers; every tab click posts back.</summary>
		public bool AutoPostBack { get; set; }
		public bool EnableEmbeddedSkins { get; set; }
		public string Skin { get; set; }
		public TabStripAlign Align { get; set; }
		/// <summary>Client handler called before a tab's click posts back; it may cancel.</summary>
		public string OnClientTabSelecting { get; set; }
		/// <summary>Client handler called with the strip's element once the page has loaded.</summary>
		public string OnClientLoad { get; set; }

		public event RadTabStripEventHandler TabClick;

		public int SelectedIndex
		{
			get { return (int?)ViewState["SelectedIndex"] ?? 0; }
			set { ViewState["SelectedIndex"] = value; }
		}

		/// <summary>The RadMultiPage with the ID MultiPageID, looked up through the naming containers.</summary>
		public RadMultiPage MultiPage
		{
			get
			{
				for (Control c = NamingContainer; c != null && !string.IsNullOrEmpty(MultiPageID); c = c.NamingContainer)
				{
					RadMultiPage multiPage = c.FindControl(MultiPageID) as RadMultiPage;
					if (multiPage != null)
						return multiPage;
				}
				return null;
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			int index;
			if (!int.TryParse(eventArgument, out index) || index < 0 || index >= Tabs.Count || !Tabs[index].Enabled)
				return;
			SelectedIndex = index;
			RadMultiPage multiPage = MultiPage;
			if (multiPage != null)
				multiPage.SelectedIndex = index;
			if (TabClick != null)
				TabClick(this, new RadTabStripEventArgs(Tabs[index]));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (!string.IsNullOrEmpty(OnClientTabSelecting))
				ClientEvents.Register(Page);
			if (!string.IsNullOrEmpty(OnClientLoad))
				Page.ClientScript.RegisterStartupScript(typeof(RadTabStrip), ClientID,
					"if(typeof " + OnClientLoad + "=='function')" + OnClientLoad + "(document.getElementById('" + ClientID + "'),null);", true);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			if (Align == TabStripAlign.Right)
				writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "right");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			for (int i = 0; i < Tabs.Count; i++)
			{
				RadTab tab = Tabs[i];
				if (!tab.Visible)
					continue;
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "inline");
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				string css = "rtsLink" + (i == SelectedIndex ? " rtsSelected" : string.Empty) + (tab.Enabled ? string.Empty : " rtsDisabled");
				writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(tab.CssClass) ? css : css + " " + tab.CssClass);
				if (tab.Style.Count > 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Style, tab.Style.Value);
				if (!string.IsNullOrEmpty(tab.ToolTip))
					writer.AddAttribute(HtmlTextWriterAttribute.Title, tab.ToolTip);
				if (tab.Enabled)
				{
					if (!string.IsNullOrEmpty(OnClientTabSelecting))
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, ClientEvents.Call(OnClientTabSelecting, ClientID));
					writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString()));
				}
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write(tab.Text);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
