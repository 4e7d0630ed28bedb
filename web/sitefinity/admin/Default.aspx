<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<script runat="server">
	public override string MenuItemName { get { return "dashboard"; } }
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<h1>Dashboard</h1>
</asp:Content>
