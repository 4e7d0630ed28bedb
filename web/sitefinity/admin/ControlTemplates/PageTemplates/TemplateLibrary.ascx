<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<h1>Template library</h1>
<p id="messageP" runat="server" class="messageP" visible="false"></p>
<p><asp:HyperLink ID="editHyperLink" runat="server" Visible="false">Edit the new template</asp:HyperLink></p>
<sf:TemplateLibrary ID="templateLibrary" runat="server" CssClass="templateLibrary" />
