<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<script runat="server">
	public override string MenuItemName { get { return "live"; } }
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<p><a id="liveLink" href="<%= ResolveUrl("~/") %>" target="_top">Open the public site</a></p>
	<iframe src="<%= ResolveUrl("~/") %>" style="width:100%;height:600px;border:0"></iframe>
</asp:Content>
