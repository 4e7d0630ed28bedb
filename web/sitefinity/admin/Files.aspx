<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<script runat="server">
	// Stand-in: the file manager's screen belongs to the file manager library, which is not rebuilt.
	public override string MenuItemName { get { return "files"; } }

	public override int RightsRequired { get { return Telerik.Cms.Security.GlobalRights.ManageFiles; } }
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<h1>Files</h1>
	<p>This is the file manager's screen. The file manager is a separate library that is not rebuilt here, so there is nothing to manage on this screen.</p>
</asp:Content>
