<%@ Control Language="C#" %>
<asp:Repeater ID="list" runat="server">
	<HeaderTemplate><table></HeaderTemplate>
	<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Eval("Type")) %></td><td><a href="<%# HttpUtility.HtmlAttributeEncode(ResolveUrl((string)Eval("Url"))) %>"><%# HttpUtility.HtmlEncode(Eval("Title")) %></a></td><td><%# Eval("LastModified") %></td></tr></ItemTemplate>
	<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
