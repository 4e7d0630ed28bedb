<%@ Control Language="C#" %>
<p class="pageTools">
	<asp:HyperLink ID="editPage" runat="server" CssClass="CmsButLeft dark"><strong><asp:Literal ID="editLinkText" runat="server" Text="Edit this page" /></strong></asp:HyperLink>
	<asp:LinkButton ID="deleteVersionButton" runat="server" Text="Delete this language version" />
	<asp:HyperLink ID="newWindowLink" runat="server" Target="_blank" Text="Open in a new window" />
</p>
<p class="info"><asp:Literal ID="InfoText" runat="server" /></p>
<iframe id="viewport" runat="server" class="viewport" style="width:100%;height:600px;border:0"></iframe>
