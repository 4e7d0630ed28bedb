<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:MessageControl ID="message" runat="server" />
<asp:MultiView ID="EditPropertiesMultiView" runat="server" ActiveViewIndex="0">
	<asp:View runat="server">
		<h2>New language version of <asp:Label ID="PageName" runat="server" /></h2>
		<p><asp:Label AssociatedControlID="Title" runat="server" Text="Title" /> <asp:TextBox ID="Title" runat="server" /></p>
		<p><asp:Label AssociatedControlID="Description" runat="server" Text="Description" /> <asp:TextBox ID="Description" runat="server" TextMode="MultiLine" /></p>
		<p><asp:Label AssociatedControlID="Keywords" runat="server" Text="Keywords" /> <asp:TextBox ID="Keywords" runat="server" /></p>
		<p><asp:LinkButton ID="submit" runat="server" CommandName="Submit" Text="Create this language version" /></p>
	</asp:View>
	<asp:View runat="server">
		<p>You are not allowed to add a language version of this page.</p>
	</asp:View>
</asp:MultiView>
