<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="wf" Namespace="Telerik.Workflow.WebControls" Assembly="Telerik.Stubs" %>
<h2 id="gridTitle" runat="server"></h2>
<cms:MessageControl ID="message" runat="server" />
<p>
	<asp:DropDownList ID="searchField" runat="server">
		<asp:ListItem Value="MenuName" Text="Name" />
		<asp:ListItem Value="Title" Text="Title" />
		<asp:ListItem Value="Description" Text="Description" />
		<asp:ListItem Value="Keywords" Text="Keywords" />
		<asp:ListItem Value="Url" Text="URL" />
	</asp:DropDownList>
	<asp:TextBox ID="searchWords" runat="server" />
	<asp:Button ID="searchButton" runat="server" Text="Search" />
</p>
<p id="toolsPanel" runat="server">
	<asp:LinkButton ID="viewAll" runat="server" Text="All pages" />
	<asp:Repeater ID="workflowFilter" runat="server"><ItemTemplate><asp:LinkButton runat="server" CommandArgument='<%# Eval("Value") %>' Text='<%# Eval("Text") %>' /></ItemTemplate><SeparatorTemplate> | </SeparatorTemplate></asp:Repeater>
</p>
<p id="gridActionsPanel" runat="server">With the checked pages: <wf:WorkflowActionCommnads ID="workflowActions" runat="server" /></p>
<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PageSize="10" GridLines="None" CssClass="listing">
	<Columns>
		<asp:TemplateField>
			<HeaderTemplate><asp:CheckBox ID="checkAll" runat="server" /></HeaderTemplate>
			<ItemTemplate><asp:CheckBox ID="rowCheck" runat="server" /></ItemTemplate>
		</asp:TemplateField>
		<asp:TemplateField HeaderText="Name" SortExpression="Name">
			<ItemTemplate><asp:LinkButton runat="server" CommandName="Select" Text='<%# Eval("Name") %>' /></ItemTemplate>
		</asp:TemplateField>
		<asp:BoundField DataField="TemplateName" HeaderText="Template" />
		<asp:BoundField DataField="DateModified" HeaderText="Modified" SortExpression="DateModified" />
		<asp:BoundField DataField="Modifier" HeaderText="Modified by" SortExpression="Modifier" />
		<asp:BoundField DataField="Status" HeaderText="Status" SortExpression="Status" />
		<asp:TemplateField>
			<ItemTemplate>
				<asp:HyperLink ID="preview" runat="server" Target="_blank" NavigateUrl='<%# Eval("DefaultUrl") %>' Text="Preview" />
				<asp:Label ID="noPreview" runat="server" Visible="false" Text="Group page" />
			</ItemTemplate>
		</asp:TemplateField>
		<asp:TemplateField ItemStyle-CssClass="gridActions">
			<ItemTemplate><asp:LinkButton ID="cmdDelete" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate>
		</asp:TemplateField>
	</Columns>
</asp:GridView>
<div id="emptyWindow" runat="server" visible="false">
	<p>There are no pages yet.</p>
</div>
