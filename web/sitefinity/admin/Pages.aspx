<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Linq" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<script runat="server">
	public override string MenuItemName { get { return "pages"; } }

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// The screens come back with ?select=<page id>; without one all pages are listed.
		if (!IsPostBack)
		{
			Guid id = string.IsNullOrEmpty(Request.QueryString["select"]) ? Guid.Empty : new Guid(Request.QueryString["select"]);
			siteMap.SelectedPageID = id;
			pageEditor.Select(id);
		}
	}

	private int registered = int.MaxValue;

	private List<Control> StateControls
	{
		get
		{
			return typeof(Page).GetField("requireStateControls", System.Reflection.BindingFlags.NonPublic
				| System.Reflection.BindingFlags.Instance)?.GetValue(this) as List<Control>;
		}
	}

	protected override void OnPreLoad(EventArgs e)
	{
		base.OnPreLoad(e);
		if (IsPostBack && StateControls != null)
			this.registered = StateControls.Count;
	}

	protected override void OnPreRenderComplete(EventArgs e)
	{
		base.OnPreRenderComplete(e);
		// Mono hands control state out by the order in which controls ask for it (.NET by their
		// IDs). Controls that left the tree are dropped from that order, and the controls that an
		// event of this request added to a part built before it (a header tag's rows) are put in
		// the order in which the next request builds that part: each composite control makes its
		// children (these ask children first) when the composites are reached in tree order.
		List<Control> controls = StateControls;
		if (controls == null)
			return;
		Dictionary<Control, int> pre = new Dictionary<Control, int>(), post = new Dictionary<Control, int>();
		this.Number(this, pre, post);
		List<Control> early = controls.GetRange(0, Math.Min(this.registered, controls.Count));
		controls.RemoveAll(control => !pre.ContainsKey(control));
		Dictionary<Control, List<Control>> parts = new Dictionary<Control, List<Control>>();
		foreach (Control control in controls)
		{
			Control part = control.Parent;
			while (part != null && !(early.Contains(part) && controls.Contains(part)))
				part = part.Parent;
			if (!early.Contains(control) && part != null && !(part is PageEditorBase))
			{
				if (!parts.ContainsKey(part))
					parts[part] = new List<Control>();
				parts[part].Add(control);
			}
		}
		foreach (KeyValuePair<Control, List<Control>> part in parts)
		{
			List<Control> group = part.Value;
			controls.RemoveAll(group.Contains);
			group.Sort((x, y) => Key(x, pre, post).CompareTo(Key(y, pre, post)));
			int first = group.Min(control => pre[control]);
			int at = controls.FindLastIndex(other => IsAncestor(part.Key, other) && pre[other] < first);
			controls.InsertRange(at < 0 ? controls.Count : at + 1, group);
		}
	}

	private void Number(Control control, Dictionary<Control, int> pre, Dictionary<Control, int> post)
	{
		pre[control] = pre.Count;
		foreach (Control child in control.Controls)
			this.Number(child, pre, post);
		post[control] = post.Count;
	}

	private static long Key(Control control, Dictionary<Control, int> pre, Dictionary<Control, int> post)
	{
		Control owner = control.Parent;
		while (!(owner is CompositeControl || owner is CompositeDataBoundControl || owner is Page))
			owner = owner.Parent;
		return (long)pre[owner] << 32 | (long)post[control];
	}

	private static bool IsAncestor(Control ancestor, Control control)
	{
		for (control = control.Parent; control != null; control = control.Parent)
			if (control == ancestor)
				return true;
		return false;
	}
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<asp:ScriptManager ID="scriptManager" runat="server" EnablePartialRendering="false" />
	<div class="siteMap"><sf:SiteMapPanel ID="siteMap" runat="server" PageEditorID="pageEditor" /></div>
	<div class="pageEditor"><sf:PageEditor ID="pageEditor" runat="server" SiteMapPanelId="siteMap" /></div>
</asp:Content>
