<%@ Page Language="C#" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e) { Response.Redirect("~/sitefinity/admin/Default.aspx"); }
</script>
