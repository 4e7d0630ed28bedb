<%@ Control Language="C#" %>
<asp:Repeater ID="pagesRepeater" runat="server">
	<HeaderTemplate><a href="#" class="pagesCount" onclick="return togglePages(this);"><span id="pagesCount" runat="server"></span></a><div class="templatePages" style="display:none"><strong id="pagesCount2" runat="server"></strong><ul></HeaderTemplate>
	<ItemTemplate><li><asp:HyperLink ID="pageLink" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("Name")) %>' /></li></ItemTemplate>
	<FooterTemplate></ul></div></FooterTemplate>
</asp:Repeater>
