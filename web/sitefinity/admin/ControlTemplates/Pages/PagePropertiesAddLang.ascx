<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:MessageControl ID="message" runat="server" />
<h2>New language version of <asp:Label ID="PageName" runat="server" /></h2>
<p><asp:Label AssociatedControlID="Title" runat="server" Text="Title" /> <asp:TextBox ID="Title" runat="server" /></p>
<p><asp:Label AssociatedControlID="Description" runat="server" Text="Description" /> <asp:TextBox ID="Description" runat="server" /></p>
<p><asp:Label AssociatedControlID="Keywords" runat="server" Text="Keywords" /> <asp:TextBox ID="Keywords" runat="server" /></p>
<p><asp:LinkButton ID="submit" runat="server" CommandName="Submit" Text="Create this language version" /></p>
