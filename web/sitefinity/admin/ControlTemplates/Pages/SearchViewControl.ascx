<%@ Control Language="C#" %>
<dl>
	<dt>Index each page when it is published</dt><dd><asp:Label ID="autoIndex" runat="server" /></dd>
	<dt>Index non-public pages</dt><dd><asp:Label ID="indexNonPublicPages" runat="server" /></dd>
	<dt>Starting page</dt><dd><asp:Label ID="startingNodeUrl" runat="server" /></dd>
</dl>
