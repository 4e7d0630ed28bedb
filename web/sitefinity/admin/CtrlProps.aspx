<%@ Page Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
			editor.Select(new Guid(Request.QueryString["sfctrlid"]), Request.QueryString["sfdefclid"]);
	}

	protected void Page_PreRender(object sender, EventArgs e)
	{
		Title = editor.Title;
	}
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
	<form id="form1" runat="server">
		<sf:ControlEditor ID="editor" runat="server" />
	</form>
</body>
</html>
