<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<script runat="server">
	public override string MenuItemName { get { return "admin_services"; } }
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<cms:MessageControl ID="message" runat="server" />
	<cms:ServiceList ID="serviceList" runat="server">
		<LayoutTemplate>
			<ul>
				<asp:Repeater ID="listRepeater" runat="server">
					<ItemTemplate><li><asp:HyperLink ID="navigateBtn" runat="server" /></li></ItemTemplate>
				</asp:Repeater>
				<asp:PlaceHolder ID="permissionsHolder" runat="server">
					<li><asp:HyperLink ID="permissions" runat="server" NavigateUrl="Services.aspx?perms=all" Text="Permissions" /></li>
				</asp:PlaceHolder>
			</ul>
		</LayoutTemplate>
	</cms:ServiceList>
	<h1><asp:Literal ID="titleLiteral" runat="server" /></h1>
	<asp:PlaceHolder ID="controlPanelHolder" runat="server" />
</asp:Content>
