<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<sf:MessageControl ID="message" runat="server" />
<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true" PageSize="20" CssClass="listItems">
	<Columns>
		<asp:TemplateField HeaderText="Template"><ItemTemplate><asp:LinkButton runat="server" CommandName="Select" Text='<%# HttpUtility.HtmlEncode(Eval("Name")) %>' /></ItemTemplate></asp:TemplateField>
		<asp:BoundField DataField="MasterPage" HeaderText="Master page" />
		<asp:BoundField DataField="Theme" HeaderText="Theme" />
		<asp:TemplateField HeaderText="Used by"><ItemTemplate><sf:TemplatePages ID="templatePages" runat="server" /></ItemTemplate></asp:TemplateField>
		<asp:TemplateField><ItemTemplate><asp:LinkButton ID="cmdDelete" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateField>
	</Columns>
</asp:GridView>
