<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<p class="pageTools">
	<span id="attentionBox" runat="server" class="toolTip">Your changes are saved as a draft. <strong>Publish</strong> them to make them visible on the site.</span>
	<cms:PageWorkflowMenu ID="workflow" runat="server" CssClass="workflow" Sufix="or" />
	<asp:HyperLink ID="editPage" runat="server" CssClass="CmsButLeft dark"><strong><asp:Literal ID="editLinkText" runat="server" Text="Edit this page" /></strong></asp:HyperLink>
	<asp:LinkButton ID="deleteVersionButton" runat="server" Text="Delete this language version" />
	<asp:HyperLink ID="newWindowLink" runat="server" Target="_blank" Text="Open in a new window" />
</p>
<p class="info"><asp:Literal ID="InfoText" runat="server" /></p>
<iframe id="viewport" runat="server" class="viewport" style="width:100%;height:600px;border:0"></iframe>
