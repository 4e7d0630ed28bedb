// Stand-in for the Telerik.Web.UI library: a server-side tree rendered as nested lists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>Where a node's children come from: already there, or from a NodeExpand postback.</summary>
	public enum TreeNodeExpandMode
	{
		ClientSide,
		ServerSide,
		ServerSideCallBack
	}

	public delegate void RadTreeViewEventHandler(object sender, RadTreeNodeEventArgs e);

	public class RadTreeNodeEventArgs : EventArgs
	{
		public RadTreeNodeEventArgs(RadTreeNode node)
		{
			Node = node;
		}

		public RadTreeNode Node { get; private set; }
	}

	public class RadTreeNodeCollection : Collection<RadTreeNode>
	{
	}

	/// <summary>The context menus of a tree; an index past the end gives null.</summary>
	public class RadTreeViewContextMenuCollection : Collection<Control>
	{
		public new Control this[int index]
		{
			get { return index < Count ? base[index] : null; }
		}
	}

	/// <summary>A tree node. When it has child controls they are rendered in place of Text.</summary>
	public class RadTreeNode : ControlItem
	{
		public RadTreeNode()
		{
			Nodes = new RadTreeNodeCollection();
			AllowDrag = AllowDrop = true;
		}

		public RadTreeNode(string text)
			: this()
		{
			Text = text;
		}

		public RadTreeNode(string text, string value)
			: this(text)
		{
			Value = value;
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadTreeNodeCollection Nodes { get; private set; }
		public bool Expanded { get; set; }
		public bool Selected { get; set; }
		public bool Checked { get; set; }
		public bool AllowDrag { get; set; }
		public bool AllowDrop { get; set; }
		public TreeNodeExpandMode ExpandMode { get; set; }
		public string HoveredCssClass { get; set; }
		public string SelectedCssClass { get; set; }
		public string Category { get; set; }
		public string ContextMenuID { get; set; }

		internal object SaveState()
		{
			List<string> attributes = new List<string>();
			foreach (string key in Attributes.Keys)
			{
				attributes.Add(key);
				attributes.Add(Attributes[key]);
			}
			string html = null;
			if (HasControls())
			{
				StringWriter sw = new StringWriter();
				HtmlTextWriter writer = new HtmlTextWriter(sw);
				foreach (Control c in Controls)
					c.RenderControl(writer);
				html = sw.ToString();
			}
			object[] children = new object[Nodes.Count];
			for (int i = 0; i < children.Length; i++)
				children[i] = Nodes[i].SaveState();
			int flags = (Expanded ? 1 : 0) | (Selected ? 2 : 0) | (Checked ? 4 : 0) | (AllowDrag ? 8 : 0) | (AllowDrop ? 16 : 0);
			return new object[] { Text, Value, ToolTip, CssClass, HoveredCssClass, SelectedCssClass, Category, ContextMenuID,
				(int)ExpandMode, flags, attributes.ToArray(), html, children };
		}

		internal static RadTreeNode LoadState(object state)
		{
			object[] s = (object[])state;
			int flags = (int)s[9];
			RadTreeNode node = new RadTreeNode((string)s[0], (string)s[1])
			{
				ToolTip = (string)s[2], CssClass = (string)s[3], HoveredCssClass = (string)s[4], SelectedCssClass = (string)s[5],
				Category = (string)s[6], ContextMenuID = (string)s[7], ExpandMode = (TreeNodeExpandMode)s[8],
				Expanded = (flags & 1) != 0, Selected = (flags & 2) != 0, Checked = (flags & 4) != 0, AllowDrag = (flags & 8) != 0, AllowDrop = (flags & 16) != 0
			};
			string[] attributes = (string[])s[10];
			for (int i = 0; i < attributes.Length; i += 2)
				node.Attributes[attributes[i]] = attributes[i + 1];
			if (s[11] != null)
				node.Controls.Add(new LiteralControl((string)s[11]));
			foreach (object child in (object[])s[12])
				node.Nodes.Add(LoadState(child));
			return node;
		}
	}

	/// <summary>
	/// A tree rendered as nested lists. A node's link posts back to select it (NodeClick); the
	/// +/- link posts back to expand or collapse it, and expanding a server-side node that has no
	/// children yet raises NodeExpand. The nodes are kept in view state, so the tree a postback
	/// restores replaces the nodes built before it. With CheckBoxes each shown node has a check box.
	/// </summary>
	public class RadTreeView : WebControl, IPostBackEventHandler, IPostBackDataHandler
	{
		public RadTreeView()
			: base(HtmlTextWriterTag.Div)
		{
			Nodes = new RadTreeNodeCollection();
			ContextMenus = new RadTreeViewContextMenuCollection();
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadTreeNodeCollection Nodes { get; private set; }
		public RadTreeViewContextMenuCollection ContextMenus { get; private set; }
		public bool CheckBoxes { get; set; }
		/// <summary>
		/// EnableDragAndDrop, EnableEmbeddedSkins and Skin are only stored here and never read, so
		/// nodes cannot be dragged and no skin stylesheet is applied; in Telerik these properties
		/// turn on dragging and style the tree with the named skin.
		/// </summary>
		public bool EnableDragAndDrop { get; set; }
		public bool EnableEmbeddedSkins { get; set; }
		public string Skin { get; set; }
		/// <summary>Client handler called before a node's click posts back; it may cancel.</summary>
		public string OnClientNodeClicking { get; set; }
		/// <summary>Kept for callers; nodes are not dragged without a client framework.</summary>
		public string OnClientNodeDropping { get; set; }

		public event RadTreeViewEventHandler NodeClick;
		public event RadTreeViewEventHandler NodeExpand;

		/// <summary>The first selected node, depth first, or null.</summary>
		public RadTreeNode SelectedNode
		{
			get { return Find(Nodes, n => n.Selected); }
		}

		public RadTreeNode FindNodeByValue(string value)
		{
			return Find(Nodes, n => n.Value == value);
		}

		private static RadTreeNode Find(RadTreeNodeCollection nodes, Predicate<RadTreeNode> match)
		{
			foreach (RadTreeNode node in nodes)
			{
				RadTreeNode found = match(node) ? node : Find(node.Nodes, match);
				if (found != null)
					return found;
			}
			return null;
		}

		// A node's path is its index at each level, joined by dots: "0.2.1".
		private RadTreeNode NodeAt(string path)
		{
			RadTreeNodeCollection nodes = Nodes;
			RadTreeNode node = null;
			foreach (string part in path.Split('.'))
			{
				int index;
				if (!int.TryParse(part, out index) || index < 0 || index >= nodes.Count)
					return null;
				node = nodes[index];
				nodes = node.Nodes;
			}
			return node;
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			RadTreeNode node = string.IsNullOrEmpty(eventArgument) ? null : NodeAt(eventArgument.Substring(1));
			if (node == null)
				return;
			switch (eventArgument[0])
			{
				case 'c':
					node.Expanded = false;
					break;
				case 'e':
					node.Expanded = true;
					// Here ServerSide and ServerSideCallBack both load children through a full
					// postback, and the node is switched to ClientSide afterwards so NodeExpand is
					// raised only the first time. In Telerik, ServerSideCallBack loads children
					// through a callback without a full postback, and the mode is not changed for
					// the handler.
					if (node.ExpandMode != TreeNodeExpandMode.ClientSide && node.Nodes.Count == 0)
					{
						if (NodeExpand != null)
							NodeExpand(this, new RadTreeNodeEventArgs(node));
						node.ExpandMode = TreeNodeExpandMode.ClientSide;
					}
					break;
				default:
					// Visits every node (the match never succeeds) to clear the old selection.
					Find(Nodes, n => { n.Selected = false; return false; });
					node.Selected = true;
					if (NodeClick != null)
						NodeClick(this, new RadTreeNodeEventArgs(node));
					break;
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			if (CheckBoxes)
				SetChecked(Nodes, string.Empty, new HashSet<string>(postCollection.GetValues(postDataKey) ?? new string[0]));
			return false;
		}

		// Only the nodes that were shown had a check box to post.
		private static void SetChecked(RadTreeNodeCollection nodes, string prefix, HashSet<string> checkedPaths)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].Checked = checkedPaths.Contains(prefix + i);
				if (nodes[i].Expanded)
					SetChecked(nodes[i].Nodes, prefix + i + ".", checkedPaths);
			}
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		protected override object SaveViewState()
		{
			object[] nodes = new object[Nodes.Count];
			for (int i = 0; i < nodes.Length; i++)
				nodes[i] = Nodes[i].SaveState();
			return new Pair(base.SaveViewState(), nodes);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair state = (Pair)savedState;
			base.LoadViewState(state.First);
			Nodes.Clear();
			foreach (object node in (object[])state.Second)
				Nodes.Add(RadTreeNode.LoadState(node));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (CheckBoxes)
				Page.RegisterRequiresPostBack(this);
			if (!string.IsNullOrEmpty(OnClientNodeClicking))
				ClientEvents.Register(Page);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, Nodes, string.Empty);
		}

		private void RenderNodes(HtmlTextWriter writer, RadTreeNodeCollection nodes, string prefix)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			for (int i = 0; i < nodes.Count; i++)
			{
				RadTreeNode node = nodes[i];
				string path = prefix + i;
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (node.Nodes.Count > 0 || node.ExpandMode != TreeNodeExpandMode.ClientSide)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, node.Expanded ? "rtMinus" : "rtPlus");
					// Every expand or collapse posts back, even for a ClientSide node whose
					// children are already present; Telerik toggles such nodes in the browser
					// without a postback.
					writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, (node.Expanded ? "c" : "e") + path));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(node.Expanded ? "-" : "+");
					writer.RenderEndTag();
				}
				if (CheckBoxes)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
					writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
					writer.AddAttribute(HtmlTextWriterAttribute.Value, path);
					if (node.Checked)
						writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
					writer.RenderBeginTag(HtmlTextWriterTag.Input);
					writer.RenderEndTag();
				}
				string css = (node.CssClass + (node.Selected ? " " + node.SelectedCssClass : string.Empty)).Trim();
				if (css.Length > 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
				if (!string.IsNullOrEmpty(node.HoveredCssClass))
				{
					writer.AddAttribute("onmouseover", "this.className+=' " + node.HoveredCssClass + "'");
					writer.AddAttribute("onmouseout", "this.className=this.className.replace(' " + node.HoveredCssClass + "','')");
				}
				if (!string.IsNullOrEmpty(node.ToolTip))
					writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
				writer.AddAttribute("data-value", node.Value);
				foreach (string key in node.Attributes.Keys)
					writer.AddAttribute("data-" + key, node.Attributes[key]);
				if (!string.IsNullOrEmpty(OnClientNodeClicking))
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, ClientEvents.Call(OnClientNodeClicking, ClientID));
				writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "s" + path));
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				if (node.HasControls())
					foreach (Control c in node.Controls)
						c.RenderControl(writer);
				else
					writer.Write(node.Text);
				writer.RenderEndTag();
				if (node.Expanded && node.Nodes.Count > 0)
					RenderNodes(writer, node.Nodes, path + ".");
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
