/*
 * Edits feed settings for pages. It loads a template from ControlTemplatePath into a container,
 * fills a syndication-type list and a checkbox tree of the site map, and turns the user's choices
 * into a string dictionary. InitSettings must supply the stored dictionary before
 * CreateChildControls runs, or the form is not prefilled. SaveSettings reads the container built
 * there, so child controls must exist before it is called. The pages choice is kept as
 * SelectedPages: empty means all pages, otherwise it holds the checked content-page IDs joined
 * with semicolons. OnPreRender wires the two radio buttons to client script that toggles the tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Telerik.Web.UI;
using Nolics.Engine.Management;
using Telerik.Rss;
using Telerik.Framework.Web;
using Telerik.Framework.Rss;
using Telerik.Cms.Web;
using System.Security.Permissions;
using System.Web;

namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Settings editor for page syndication; its state lives in the container built by
	/// CreateChildControls and in the dictionary passed to InitSettings or produced by
	/// SaveSettings.
	/// </summary>
	public class RssSettingsControl : CompositeControl, IRssSettingsControl
	{
		#region Nested declarations

		/// <summary>
		/// Fallback template type handed to ControlUtils.GetTemplate; it instantiates nothing.
		/// </summary>
		protected class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}

		/// <summary>
		/// Holds the instantiated template and exposes its input controls by ID; each lookup is
		/// done on first access and cached in a field.
		/// </summary>
		protected class ControlContainer : GenericContainer<RssSettingsControl>
		{
			#region Fields

			private HtmlInputRadioButton allPages;
			private HtmlInputRadioButton choosePages;
			private RadTreeView selectedPages;
			private IEditableTextControl itemCount;
			private ListControl pageSyndicationType;
			#endregion


			public ControlContainer(RssSettingsControl owner)
				: base(owner)
			{ }


			#region Properties
			public HtmlInputRadioButton AllPages
			{
				get
				{
					if (this.allPages == null)
					{
						this.allPages = this.FindRequiredControl<HtmlInputRadioButton>("allPages");
					}
					return this.allPages;
				}
			}
			public HtmlInputRadioButton ChoosePages
			{
				get
				{
					if (this.choosePages == null)
					{
						this.choosePages = this.FindRequiredControl<HtmlInputRadioButton>("choosePages");
					}
					return this.choosePages;
				}
			}
			public RadTreeView SelectedPages
			{
				get
				{
					if (this.selectedPages == null)
					{
						this.selectedPages = this.FindRequiredControl<RadTreeView>("selectedPages");
					}
					return this.selectedPages;
				}
			}
			public IEditableTextControl ItemCount
			{
				get
				{
					if (this.itemCount == null)
					{
						// The item count control is found as a plain Control and then cast, so the
						// template may use any control with ID itemCount that implements
						// IEditableTextControl.
						this.itemCount = (IEditableTextControl)this.FindRequiredControl<Control>("itemCount");
					}
					return this.itemCount;
				}
			}
			public ListControl PageSyndicationType
			{
				get
				{
					if (this.pageSyndicationType == null)
					{
						this.pageSyndicationType = this.FindRequiredControl<ListControl>("pageSyndicationType");
					}
					return this.pageSyndicationType;

				}
			}
			#endregion

		}
		#endregion

		#region Fields
		private ControlContainer container;
		private ITemplate template;
		/// <summary>
		/// Dictionary given by InitSettings and used to prefill the form; SaveSettings replaces it
		/// with a new one.
		/// </summary>
		private IDictionary<string, string> settings;
		/// <summary>
		/// Created in CreateChildControls and used by GetNodes to look up each checked page.
		/// </summary>
		private CmsManager manager;

		#endregion

		#region Properties

		public string ControlTemplatePath
		{
			get
			{
				// Falls back to the built-in template path when no path is stored in ViewState.
				object templatePath = ViewState["ControlTemplatePath"];
				return templatePath != null ?
					 (string)templatePath :
					 "~/Sitefinity/Admin/ControlTemplates/Pages/RssSettingsControl.ascx";
			}
			set
			{
				ViewState["ControlTemplatePath"] = value;
			}
		}
		#endregion


		#region Methods

		/// <summary>
		/// Only stores the reference; it takes effect when CreateChildControls next runs, so call
		/// it before child controls are created.
		/// </summary>
		public void InitSettings(IDictionary<string, string> rssSettings)
		{
			this.settings = rssSettings;
		}
		public IDictionary<string, string> SaveSettings()
		{
			// A fresh dictionary is built on each call, so no keys from the dictionary passed to
			// InitSettings are carried over.
			this.settings = new Dictionary<string, string>();

			settings["ItemCount"] = container.ItemCount.Text;
			settings["SyndicationType"] = container.PageSyndicationType.SelectedValue;

			// If neither radio button is checked, no SelectedPages entry is written.
			if (container.AllPages.Checked)
			{
				// An empty value stands for all pages, and CreateChildControls reads it back the
				// same way.
				settings["SelectedPages"] = string.Empty;
			}
			else if (container.ChoosePages.Checked)
			{
				// Walks each root and its subtree depth first, so IDs come out in tree order. For
				// example, a checked content root A with a checked content child B and an
				// unchecked child C gives "A;B;", with a trailing semicolon.
				StringBuilder sb = new StringBuilder();
				foreach (RadTreeNode node in container.SelectedPages.Nodes)
				{
					sb = this.GetNodes(node, sb);
					sb.Append(this.GetPagesRecursive(node));
				}

				settings["SelectedPages"] = sb.ToString();
			}


			return settings;
		}
		#endregion

		protected override void CreateChildControls()
		{
			manager = new CmsManager();
			container = new ControlContainer(this);
			// The template is loaded only once per control instance and reused if child controls
			// are recreated.
			if (this.template == null)
			{
				this.template = ControlUtils.GetTemplate<DefaultTemplate>(this.ControlTemplatePath);
			}
			this.template.InstantiateIn(container);

			// The full-content option is offered only when the code runs with unrestricted ASP.NET
			// hosting permission.
			if (System.Security.SecurityManager.IsGranted(new System.Web.AspNetHostingPermission(PermissionState.Unrestricted)))
			{
				// Each option value is the name of a PageSyndicationType member taken by position
				// from Enum.GetValues, which orders members by underlying value; the view control
				// maps these names back to the same captions.
				container.PageSyndicationType.Items.Add(new ListItem(Telerik.Cms.Resources.Messages.FullDD, Enum.GetValues(typeof(PageSyndicationType)).GetValue(0).ToString()));
			}

			container.PageSyndicationType.Items.Add(new ListItem(Telerik.Cms.Resources.Messages.TitleAndUrlDD, Enum.GetValues(typeof(PageSyndicationType)).GetValue(1).ToString()));
			container.PageSyndicationType.Items.Add(new ListItem(Telerik.Cms.Resources.Messages.TitleAndDescription, Enum.GetValues(typeof(PageSyndicationType)).GetValue(2).ToString()));
			container.PageSyndicationType.Items.Add(new ListItem(Telerik.Cms.Resources.Messages.TitleOnly, Enum.GetValues(typeof(PageSyndicationType)).GetValue(3).ToString()));

			// Builds one tree per top-level site map page, each with its whole subtree, before any
			// saved state is applied.
			foreach (CmsSiteMapNode page in SiteMap.RootNode.ChildNodes)
			{
				RadTreeNode node = FillNode(page.CmsPage);
				container.SelectedPages.Nodes.Add(node);
			}
			// Saved settings are applied only when a non-empty dictionary was supplied; otherwise
			// the controls keep their template defaults.
			if (this.settings != null && this.settings.Count > 0)
			{
				container.PageSyndicationType.SelectedValue = this.settings["SyndicationType"];
				container.ItemCount.Text = this.settings["ItemCount"];
				string ids = settings["SelectedPages"];
				if (string.IsNullOrEmpty(ids))
				{
					container.AllPages.Checked = true;
					container.ChoosePages.Checked = false;
				}
				else
				{
					container.AllPages.Checked = false;
					container.ChoosePages.Checked = true;
					// Checks every node whose ID occurs in the saved list, visiting each root and
					// then all its descendants.
					foreach (RadTreeNode node in container.SelectedPages.Nodes)
					{
						CheckNode(node, ids);

						CheckSelectedPages(node.Nodes, ids);
					}
				}
			}

			Controls.Add(container);
		}

		/// <summary>
		/// Empty overrides drop the wrapping element that CompositeControl would otherwise write,
		/// so only the container's markup is output.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{ }

		public override void RenderEndTag(HtmlTextWriter writer)
		{ }


		/// <summary>
		/// Iterates iteratively the Page nodes.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns></returns>
		protected string GetPagesRecursive(RadTreeNode node)
		{
			// Each level builds its own builder and returns a string, which the caller appends
			// after the node's own ID, giving pre-order output.
			StringBuilder sb = new StringBuilder();
			foreach (RadTreeNode treeNode in node.Nodes)
			{
				sb = this.GetNodes(treeNode, sb);
				sb.Append(this.GetPagesRecursive(treeNode));
			}
			return sb.ToString();
		}
		/// <summary>
		/// Ges the nodes.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="values">The values.</param>
		/// <returns></returns>
		protected StringBuilder GetNodes(RadTreeNode node, StringBuilder values)
		{
			// Only checked nodes are considered; the node value is parsed as a page GUID and the
			// page is loaded to test its type.
			if (node.Checked)
			{
				ICmsPage page = (ICmsPage)manager.GetPage(new Guid(node.Value.ToString()));
				// Checked nodes whose page is not a content page are left out of the list.
				if (page.PageType == CmsPageType.ContentPage)
				{
					values.Append(node.Value.ToString());
					values.Append(";");
				}
			}

			return values;
		}
		/// <summary>
		/// Fills the node.
		/// </summary>
		/// <param name="root">The root.</param>
		/// <returns></returns>
		protected RadTreeNode FillNode(ICmsPage root)
		{
			// The node text is the page name and its value is the page ID string, which
			// SaveSettings and CheckNode use to match pages.
			RadTreeNode node = new RadTreeNode(root.Name, root.ID.ToString());

			foreach (ICmsPage child in root.Pages)
			{
				RadTreeNode childNode = FillNode(child);
				node.Nodes.Add(childNode);
			}

			// Every node is expanded, so the whole tree shows at once.
			node.Expanded = true;

			return node;
		}
		/// <summary>
		/// Checks the selected pages.
		/// </summary>
		/// <param name="nodes">The nodes.</param>
		/// <param name="ids">The ids.</param>
		protected void CheckSelectedPages(RadTreeNodeCollection nodes, string ids)
		{
			foreach (RadTreeNode node in nodes)
			{
				CheckNode(node, ids);

				CheckSelectedPages(node.Nodes, ids);
			}
		}
		/// <summary>
		/// Checks the node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="ids">The ids.</param>
		protected void CheckNode(RadTreeNode node, string ids)
		{
			// Matching is a substring search in the semicolon-joined ID list.
			if (ids.IndexOf(node.Value) != -1)
			{
				node.Checked = true;
				ids = ids.Remove(ids.IndexOf(node.Value), node.Value.Length + 1);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (this.Page != null)
			{
				this.Page.ClientScript.RegisterClientScriptResource(typeof(RssSettingsControl), "Telerik.Cms.Resources.Rss.js");

				// Both radio buttons call the same script function with the tree's client ID and
				// their own value.
				container.AllPages.Attributes["onclick"] = "toggleTreeView('" + container.SelectedPages.ClientID + "', this.value);";
				container.ChoosePages.Attributes["onclick"] = "toggleTreeView('" + container.SelectedPages.ClientID + "', this.value);";
				// Passes the value of the currently selected radio button so the script can set
				// the tree's initial state on load.
				string child = container.AllPages.Checked ? container.AllPages.Value : container.ChoosePages.Value;
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(Page), Guid.Empty.ToString(), "setOnLoad('" + container.SelectedPages.ClientID + "', '" + child + "');", true);
			}
		}
	}
}
