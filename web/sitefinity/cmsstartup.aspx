<%@ Page Language="C#" Inherits="Telerik.Cms.Web.StartupPage" Title="Setup" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
	<p>The site is not set up yet. Set up the CMS provider in the telerik/cms section of web.config,
	and remove disabled="true" from it.</p>
</body>
</html>
