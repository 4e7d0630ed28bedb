<%@ Page Language="C#" Title="Sign in" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
	<form id="form1" runat="server">
		<asp:Login ID="Login" runat="server" />
	</form>
</body>
</html>
