<%@ Page Language="C#" %>
<script runat="server">
	// The start screen the user saved in his settings, else the dashboard.
	protected void Page_Load(object sender, EventArgs e)
	{
		string start = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<string>("startPage");
		Response.Redirect(string.IsNullOrEmpty(start) ? "~/sitefinity/admin/Default.aspx" : Telerik.Cms.Web.UrlHelper.ResolveLanguageUrl(start));
	}
</script>
