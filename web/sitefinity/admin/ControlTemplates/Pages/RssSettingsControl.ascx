<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Stubs" %>
<fieldset>
	<asp:Label runat="server" AssociatedControlID="itemCount" Text="Items: " /><asp:TextBox ID="itemCount" runat="server" /><br />
	<asp:Label runat="server" AssociatedControlID="pageSyndicationType" Text="Each item shows: " /><asp:DropDownList ID="pageSyndicationType" runat="server" /><br />
	<input type="radio" id="allPages" name="pages" value="all" runat="server" checked="true" /><label>All pages</label>
	<input type="radio" id="choosePages" name="pages" value="chosen" runat="server" /><label>Chosen pages</label>
	<telerik:RadTreeView ID="selectedPages" runat="server" CheckBoxes="true" />
</fieldset>
