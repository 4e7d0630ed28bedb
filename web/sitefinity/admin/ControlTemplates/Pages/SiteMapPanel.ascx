<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Stubs" %>
<asp:LinkButton ID="newPage" runat="server" CommandName="New" CssClass="CmsButLeft new"><strong>Create a new page</strong></asp:LinkButton>
<sf:MessageControl ID="message" runat="server" />
<ul class="SiteMapTools">
	<li><asp:LinkButton ID="duplicate" runat="server" CommandName="Duplicate" Text="Duplicate" ToolTip="Copy the selected page" /></li>
	<li><asp:LinkButton ID="duplicateAll" runat="server" CommandName="Duplicate" CommandArgument="Recursive" Text="Duplicate with child pages" /></li>
	<li><asp:LinkButton ID="homePage" runat="server" CommandName="HomePage" Text="Set as home page" /></li>
	<li><asp:LinkButton ID="moveUp" runat="server" CommandName="MoveUp" Text="Up" /></li>
	<li><asp:LinkButton ID="moveDown" runat="server" CommandName="MoveDown" Text="Down" /></li>
	<li><asp:LinkButton ID="delete" runat="server" CommandName="Delete" Text="Delete" /></li>
</ul>
<telerik:RadTreeView ID="SiteNavigation" runat="server" EnableEmbeddedSkins="false" Skin="SitefinitySiteMap" />
