<%@ Page Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Upload controls</title></head>
<body>
	<form id="form1" runat="server">
		<sf:ControlUploader ID="uploader" runat="server" />
	</form>
</body>
</html>
