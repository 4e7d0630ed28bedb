<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<%@ Import Namespace="Telerik.Personalization" %>
<%@ Import Namespace="Telerik.Personalization.Configuration" %>
<script runat="server">
	// Stand-in for the personalization library's settings screen: the panels listed in
	// telerik/personalization that the user may see, each with its template, saving through its own button.
	public override string MenuItemName { get { return "personalization"; } }
	public override string ContentTitle { get { return "Settings"; } }

	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
		foreach (SettingPanelElement element in ConfigHelper.Handler.Panels)
		{
			PersonalizationSettingPanel panel = (PersonalizationSettingPanel)Activator.CreateInstance(Type.GetType(element.Type, true));
			if (!panel.CanBecomeVisible)
				continue;
			panel.ID = element.Name;
			panel.TemplatePath = element.TemplatePath;
			panel.SaveClicked += delegate(object sender, CommandEventArgs args) { this.message.Text = HttpUtility.HtmlEncode(args.CommandArgument); };
			this.panels.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(panel.SettingText) + "</h2>"));
			this.panels.Controls.Add(panel);
		}
	}
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<h1>Settings</h1>
	<p><asp:Label ID="message" runat="server" EnableViewState="false" /></p>
	<asp:PlaceHolder ID="panels" runat="server" />
</asp:Content>
