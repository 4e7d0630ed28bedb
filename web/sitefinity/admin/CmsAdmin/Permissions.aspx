<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<script runat="server">
	// The global rights (CmsAccess, EditTemplates, ManageFiles, ManageUsers, ManagePermissions) of each role.
	public override string MenuItemName { get { return "admin_permissions"; } }

	public override int RightsRequired { get { return Telerik.Cms.Security.GlobalRights.ManagePermissions; } }

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		if (!this.IsPostBack)
		{
			this.permissionSet.DataSource = new object[] { Telerik.Cms.Security.GlobalPermissions.Instance };
			this.permissionSet.DataBind();
		}
	}

	private void PermissionSet_NeedDataSource(object sender, SecuredObjectEventArgs e)
	{
		e.SecuredObject = Telerik.Cms.Security.GlobalPermissions.Instance;
	}

	private void PermissionSet_Changed(object sender, EventArgs e)
	{
		this.message.Message = "The permissions were saved.";
		this.message.Mode = MessageMode.Success;
	}
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<cms:MessageControl ID="message" runat="server" />
	<cms:PermissionSet ID="permissionSet" runat="server" Caption="Global permissions"
		OnNeedDataSource="PermissionSet_NeedDataSource" OnChanged="PermissionSet_Changed" />
</asp:Content>
