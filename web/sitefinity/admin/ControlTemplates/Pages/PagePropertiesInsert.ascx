<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<sf:MessageControl ID="message" runat="server" />
<fieldset class="pageProperties">
	<p><label>Name</label> <asp:TextBox ID="PageName" runat="server" /><asp:Literal ID="pageExtension" runat="server" /></p>
	<p><label>Menu name</label> <asp:TextBox ID="MenuLabel" runat="server" /></p>
	<p><label>Show in navigation</label> <asp:RadioButtonList ID="Navigable" runat="server" /></p>
	<p><label>Page type</label> <asp:RadioButtonList ID="PageTypeOptions" runat="server" /></p>
	<asp:PlaceHolder ID="extCont0" runat="server"><p><label>External URL</label> <asp:TextBox ID="ExternalURL" runat="server" /></p></asp:PlaceHolder>
	<asp:PlaceHolder ID="normCont0" runat="server">
		<p><label>Title</label> <asp:TextBox ID="Title" runat="server" /></p>
		<p><label>Description</label> <asp:TextBox ID="Description" runat="server" /></p>
		<p><label>Keywords</label> <asp:TextBox ID="Keywords" runat="server" /></p>
	</asp:PlaceHolder>
	<p><label>Signed-in users only</label> <asp:RadioButtonList ID="DenyAnonymous" runat="server" /></p>
	<p><asp:LinkButton ID="saveButton" runat="server" CommandName="Submit" CssClass="CmsButLeft dark"><strong>Create</strong></asp:LinkButton></p>
</fieldset>
