<%@ Control Language="C#" %>
<asp:Repeater ID="list" runat="server">
	<HeaderTemplate><table></HeaderTemplate>
	<ItemTemplate><tr><td><a href="<%# ResolveUrl("~/Sitefinity/Admin/Pages.aspx?select=" + Eval("ID")) %>"><%# Eval("Name") %></a></td><td><%# HttpUtility.HtmlEncode(Eval("Modifier")) %></td><td><%# Eval("DateModified") %></td></tr></ItemTemplate>
	<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
