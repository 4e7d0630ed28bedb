<%@ Control Language="C#" %>
<dl>
	<dt>Items</dt><dd><asp:Label ID="itemCount" runat="server" /></dd>
	<dt>Each item shows</dt><dd><asp:Label ID="syndicationType" runat="server" /></dd>
	<dt>Pages</dt><dd><asp:Label ID="selectedPages" runat="server" /></dd>
</dl>
