<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<script runat="server">
	// Stand-in: the user manager's screen belongs to the sign-in service, which is not rebuilt.
	public override string MenuItemName { get { return "admin_users"; } }

	public override int RightsRequired { get { return Telerik.Cms.Security.GlobalRights.ManageUsers; } }
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<h1>Users</h1>
	<p>This is the user manager's screen. The user manager is part of the sign-in service, which is not rebuilt here: users and roles are kept in App_Data/Users.xml.</p>
</asp:Content>
