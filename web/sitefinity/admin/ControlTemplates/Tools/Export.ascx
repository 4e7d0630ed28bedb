<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:MessageControl ID="message" runat="server" />
<div id="divFaq" runat="server" class="faq"><p><b>Where is the export?</b> In App_Data/Sitefinity_Exports, a zip named after it.</p></div>
<fieldset>
	<p>Packs the site's files, its pages and roles and a copy of web.config into App_Data/Sitefinity_Exports/<em>name</em>.zip.</p>
	<p><asp:Label runat="server" AssociatedControlID="templateName" Text="Name" />
		<asp:TextBox ID="templateName" runat="server" />
		<asp:RequiredFieldValidator runat="server" ControlToValidate="templateName" ValidationGroup="templateSettings" Text="A name is needed." /></p>
	<p><asp:Label runat="server" AssociatedControlID="templateDescription" Text="Description" />
		<asp:TextBox ID="templateDescription" runat="server" /></p>
	<asp:Button ID="exportButton" runat="server" CommandName="Export" Text="Export" ValidationGroup="templateSettings" />
</fieldset>
