<%@ Control Language="C#" %>
<p class="noMasterPages">There are no master pages in ~/App_Master/Library/.
	<asp:LinkButton ID="gotoadmin" runat="server">Add master pages to the library</asp:LinkButton></p>
