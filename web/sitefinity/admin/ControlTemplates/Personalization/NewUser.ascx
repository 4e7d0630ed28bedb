<%@ Control Language="C#" %>
<asp:Repeater ID="list" runat="server">
	<HeaderTemplate><table></HeaderTemplate>
	<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Eval("UserName")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Email")) %></td><td><%# Eval("CreationDate") %></td></tr></ItemTemplate>
	<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
