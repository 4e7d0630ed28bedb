<%@ Control Language="C#" %>
<p><asp:CheckBox ID="ShowMainCheckBox" runat="server" Text="Show the main section" /></p>
<asp:Repeater ID="CheckBoxContainer" runat="server">
	<ItemTemplate><p><asp:CheckBox ID="chkRecentItem" runat="server" /> <asp:Label ID="litRecentItem" runat="server" /><asp:HiddenField ID="hidKey" runat="server" /></p></ItemTemplate>
</asp:Repeater>
<asp:Button ID="SaveDashboardButton" runat="server" Text="Save" />
