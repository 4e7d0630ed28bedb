<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:MessageControl ID="message" runat="server" />
<div id="divFaq" runat="server" class="faq"><p><b>Why can't I change a right?</b> A page takes its parent's rights until its inheritance is broken.</p></div>
<asp:MultiView ID="EditPermissionsMultiView" runat="server" ActiveViewIndex="0">
	<asp:View runat="server">
		<cms:PermissionSet ID="PermissionSet1" runat="server" Caption="Permissions" />
	</asp:View>
	<asp:View runat="server">
		<p>You are not allowed to change the permissions of this page.</p>
	</asp:View>
</asp:MultiView>
