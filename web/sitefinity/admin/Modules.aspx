<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.ModulesAdminPage" %>
<script runat="server">
	// The control panel of the module that ?module=Name names, or of the first one the user may use.
	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
		if (this.Module != null)
			this.controlPanelHolder.Controls.Add(this.Module.CreateControlPanel(this));
	}
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<h1><%= HttpUtility.HtmlEncode(this.Module != null ? this.Module.Title : string.Empty) %></h1>
	<asp:PlaceHolder ID="controlPanelHolder" runat="server" />
</asp:Content>
