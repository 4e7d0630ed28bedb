<%@ Page Language="C#" Title="No permission" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
	<p>You do not have the permission to see this page.</p>
</body>
</html>
