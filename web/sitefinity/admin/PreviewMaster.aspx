<%@ Page Language="C#" %>
<script runat="server">
	// Shows a master page of the template library (?masterPageFile=Name.master) with the default content of its placeholders.
	protected override void OnPreInit(EventArgs e)
	{
		base.OnPreInit(e);
		string name = System.IO.Path.GetFileName(Request.QueryString["masterPageFile"] ?? string.Empty);
		MasterPageFile = name.EndsWith(".master", StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(Server.MapPath("~/App_Master/Library/" + name))
			? "~/App_Master/Library/" + name : "~/sitefinity/Dummy.master";
	}
</script>
