<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Group page</title></head>
<body>
	<p>This is a group page: it has no content of its own and leads visitors to its first child page.</p>
</body>
</html>
