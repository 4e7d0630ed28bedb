<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<h1>Template library</h1>
<div id="divFaq" runat="server" class="faq"><p><b>What happens when I pick a master?</b> It is copied to App_Master and a template is made from it.</p></div>
<p id="messageP" runat="server" class="messageP" visible="false"></p>
<p><asp:HyperLink ID="editHyperLink" runat="server" Visible="false">Edit the new template</asp:HyperLink></p>
<sf:TemplateLibrary ID="templateLibrary" runat="server" CssClass="templateLibrary" />
