<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<sf:MessageControl ID="message" runat="server" />
<p id="messageP" runat="server" class="messageP" visible="false"></p>
<ul class="templatesTools">
	<li class="duplicate"><asp:LinkButton ID="duplicateButton" runat="server" Text="Duplicate" /></li>
	<li class="tempDelete"><asp:LinkButton ID="deleteButton" runat="server" Text="Delete" /></li>
</ul>
<h2>Templates</h2>
<p><asp:LinkButton ID="allTemplates" runat="server" Text="All templates" /></p>
<sf:TemplatesList ID="tmpList" runat="server" />
<h2>Add a template</h2>
<ul class="addTemp">
	<li class="uplMaster"><asp:LinkButton ID="uploadMaster" runat="server" Text="Upload a master page" /></li>
	<li>or <asp:LinkButton ID="templatesLibrary" runat="server" Text="pick one from the library" /></li>
</ul>
