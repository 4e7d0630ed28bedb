<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<sf:MessageControl ID="message" runat="server" />
<div id="divFaq" runat="server" class="faq"><p><b>Which URL does a page answer to?</b> Its name under its parents' names, and each additional URL listed below.</p></div>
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
	<asp:PlaceHolder ID="comCont0" runat="server">
		<p><label>Signed-in users only</label> <asp:RadioButtonList ID="DenyAnonymous" runat="server" /></p>
		<p><label>Require SSL</label> <asp:RadioButtonList ID="ssl" runat="server" /></p>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="normCont1" runat="server">
		<p><sf:CacheSettingsControl ID="cacheSettings" runat="server" /></p>
		<p><asp:CheckBox ID="disableViewState" runat="server" Text="Disable view state" /></p>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="idxCont0" runat="server"><p><label>Index for search</label> <asp:RadioButtonList ID="indexing" runat="server" /></p></asp:PlaceHolder>
	<asp:PlaceHolder ID="normgroupCont0" runat="server">
		<h3>URLs</h3>
		<sf:UrlFieldsPanel ID="UrlFields" runat="server">
			<ItemTemplate>
				<p>Generated: <asp:Literal ID="GeneratedUrlText" runat="server" />
					<asp:Label ID="DefaultLabel" runat="server" Text="(default)" /><asp:LinkButton ID="SetDefault" runat="server" Text="Make default" /></p>
				<sf:UrlFields ID="urls" runat="server">
					<ItemTemplate>
						<asp:TextBox ID="UrlText" runat="server" />
						<asp:CheckBox ID="Redirect" runat="server" Text="Redirect" />
						<asp:Label ID="DefaultLabel" runat="server" Text="(default)" /><asp:LinkButton ID="SetDefault" runat="server" Text="Make default" />
						<asp:LinkButton ID="DeleteButton" runat="server" CommandName="Delete" Text="Delete" />
					</ItemTemplate>
				</sf:UrlFields>
				<asp:LinkButton ID="addUrl" runat="server" CommandName="AddUrl" Text="Add a URL" />
			</ItemTemplate>
		</sf:UrlFieldsPanel>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="normCont2" runat="server">
		<h3>Header tags</h3>
		<sf:HeaderTags ID="HeaderTags" runat="server" />
	</asp:PlaceHolder>
	<p><asp:LinkButton ID="saveButton" runat="server" CommandName="Submit" CssClass="CmsButLeft dark"><strong>Save</strong></asp:LinkButton></p>
</fieldset>
