<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Stubs" %>
<telerik:RadTreeView ID="siteMap" runat="server" />
