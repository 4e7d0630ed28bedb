<%@ Control Language="C#" %>
<fieldset>
	<asp:CheckBox ID="indexNonPublicPages" runat="server" Text="Index non-public pages" /><br />
	<asp:CheckBox ID="fireIndexEventOnPagePublished" runat="server" Text="Index each page when it is published" /><br />
	<asp:Label runat="server" AssociatedControlID="rootPageToIndex" Text="Starting page: " />
	<asp:TextBox ID="rootPageToIndex" runat="server" />
	<asp:Button ID="urlPicker" runat="server" Text="Pick..." />
</fieldset>
