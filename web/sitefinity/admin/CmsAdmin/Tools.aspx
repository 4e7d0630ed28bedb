<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.ToolsAdminPage" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<cms:ToolsList ID="toolsList" runat="server">
		<LayoutTemplate>
			<ul>
				<asp:Repeater ID="listRepeater" runat="server">
					<ItemTemplate><li><asp:HyperLink ID="navigateBtn" runat="server" /></li></ItemTemplate>
				</asp:Repeater>
			</ul>
		</LayoutTemplate>
	</cms:ToolsList>
	<h1><asp:Literal ID="titleLiteral" runat="server" /></h1>
	<asp:PlaceHolder ID="controlPanelHolder" runat="server" />
</asp:Content>
