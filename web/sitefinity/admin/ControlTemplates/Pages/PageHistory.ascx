<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:MessageControl ID="message" runat="server" />
<asp:MultiView ID="PageHistoryMultiView" runat="server" ActiveViewIndex="0">
	<asp:View runat="server">
		<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" GridLines="None" CssClass="listing">
			<Columns>
				<asp:BoundField DataField="Version" HeaderText="Version" />
				<asp:BoundField DataField="DateModified" HeaderText="Date" />
				<asp:BoundField DataField="Modifier" HeaderText="Modified by" />
				<asp:TemplateField>
					<ItemTemplate>
						<asp:HyperLink ID="PreviewLink" runat="server" Text="Preview" />
						<asp:LinkButton ID="RollbackButton" runat="server" Text="Rollback" />
						<asp:LinkButton ID="RestoreButton" runat="server" Text="Restore" />
					</ItemTemplate>
				</asp:TemplateField>
			</Columns>
		</asp:GridView>
	</asp:View>
	<asp:View runat="server">
		<p>An external page has no history.</p>
	</asp:View>
</asp:MultiView>
