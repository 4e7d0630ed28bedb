<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Stubs" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="files" Namespace="Telerik.FileManager" Assembly="Telerik.Stubs" %>
<telerik:RadTabStrip ID="urlTabs" runat="server" MultiPageID="urlPages">
	<Tabs>
		<telerik:RadTab Text="Site pages" />
		<telerik:RadTab Text="Files" />
	</Tabs>
</telerik:RadTabStrip>
<telerik:RadMultiPage ID="urlPages" runat="server">
	<telerik:RadPageView runat="server"><sf:CmsUrlWebEditor ID="cmsUrlWebEditor1" runat="server" /></telerik:RadPageView>
	<telerik:RadPageView runat="server"><files:UrlWebEditor ID="urlWebEditor1" runat="server" /></telerik:RadPageView>
</telerik:RadMultiPage>
