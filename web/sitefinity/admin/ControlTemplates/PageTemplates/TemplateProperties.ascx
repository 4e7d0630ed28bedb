<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<sf:MessageControl ID="message" runat="server" />
<p><label for="<%= PageName.ClientID %>">Template name</label> <asp:TextBox ID="PageName" runat="server" /></p>
<p><asp:LinkButton ID="saveButton" runat="server" CommandName="Submit" CssClass="CmsButLeft dark"><strong>Save</strong></asp:LinkButton></p>
