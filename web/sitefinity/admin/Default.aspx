<%@ Page Language="C#" MasterPageFile="~/sitefinity/admin/Admin.master" Inherits="Telerik.Cms.Web.AdminPage" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Telerik.Personalization" %>
<script runat="server">
	public override string MenuItemName { get { return "dashboard"; } }

	// The main section while the user's setting shows it, then the dashboard items of the CMS and of
	// the modules that offer some, each through its template (a Repeater "list" bound to the item's
	// data) with its rows-per-page choice.
	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
		this.mainSection.Visible = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showMainSection", true);
		List<IPersonalizedDashboardItem> items = new List<IPersonalizedDashboardItem>(Telerik.Cms.Web.UI.Personalization.GlobalDashboardItems.Instance.DashboardItems);
		foreach (Telerik.IWebModule module in Telerik.ModuleManager.WebModules.Values)
			if (module is IPersonalizedDashboard)
				items.AddRange(((IPersonalizedDashboard)module).DashboardItems);
		foreach (IPersonalizedDashboardItem item in items)
		{
			this.dashboard.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(item.Title) + "</h2>"));
			Control template = LoadControl(item.TemplatePath);
			template.ID = item.CloseSettingKey;
			this.dashboard.Controls.Add(template);
			Repeater list = (Repeater)template.FindControl("list");
			list.DataSource = item.DataSource;
			list.DataBind();
			PersonalizedDashboardItem saving = item as PersonalizedDashboardItem;
			if (saving == null)
				continue;
			DropDownList rows = new DropDownList { ID = "rows", AutoPostBack = true, EnableViewState = false };
			string count = PersonalizationManager.DefaultInstance.GetGlobalValue<int>(item.RowPerPageSettingKey, 5).ToString();
			foreach (string value in new string[] { "1", "3", "5", "10", "20" })
				rows.Items.Add(new ListItem(value) { Selected = value == count });
			rows.SelectedIndexChanged += delegate
			{
				saving.SaveRowPerPage(int.Parse(rows.SelectedValue));
				list.DataSource = saving.DataSource;
				list.DataBind();
			};
			template.Controls.Add(new LiteralControl("<p>Rows per page "));
			template.Controls.Add(rows);
			template.Controls.Add(new LiteralControl("</p>"));
		}
	}
</script>
<asp:Content ContentPlaceHolderID="Content" runat="server">
	<asp:PlaceHolder ID="mainSection" runat="server"><h1>Dashboard</h1></asp:PlaceHolder>
	<asp:PlaceHolder ID="dashboard" runat="server" />
</asp:Content>
