<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Stubs" %>
<h1>Upload a master page</h1>
<sf:MessageControl ID="message" runat="server" />
<p><label for="<%= templateName.ClientID %>">Template name</label> <asp:TextBox ID="templateName" runat="server" /></p>
<telerik:RadUpload ID="masterPageUploader" runat="server" AllowedFileExtensions=".master" />
<p>
	<asp:LinkButton ID="uploadButton" runat="server" CssClass="CmsButLeft dark"><strong>Upload and create the template</strong></asp:LinkButton>
	<asp:LinkButton ID="backButton" runat="server" CausesValidation="false">Back</asp:LinkButton>
</p>
