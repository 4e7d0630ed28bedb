<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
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
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<asp:ScriptManager ID="scriptManager" runat="server" EnablePartialRendering="false" />
	<div class="siteMap"><sf:SiteMapPanel ID="siteMap" runat="server" PageEditorID="pageEditor" /></div>
	<div class="pageEditor"><sf:PageEditor ID="pageEditor" runat="server" SiteMapPanelId="siteMap" /></div>
</asp:Content>
