<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<script runat="server">
	public override string MenuItemName { get { return "pages_templates"; } }
	public override int RightsRequired { get { return Telerik.Cms.Security.GlobalRights.EditTemplates; } }

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// The editor's links come back with ?select=<template id>; without one all templates are listed.
		if (!IsPostBack)
			templateList.SelectTemplate(string.IsNullOrEmpty(Request.QueryString["select"]) ? Guid.Empty : new Guid(Request.QueryString["select"]));
	}
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<div class="templatesList"><sf:TemplateListEditor ID="templateList" runat="server" TemplateEditorID="templateEditor" /></div>
	<div class="templatesEditor"><sf:TemplateEditor ID="templateEditor" runat="server" TemplateListEditorID="templateList" /></div>
</asp:Content>
