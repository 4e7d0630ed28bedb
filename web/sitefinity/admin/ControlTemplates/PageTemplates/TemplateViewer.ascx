<%@ Control Language="C#" %>
<p class="pageTools"><asp:HyperLink ID="editPage" runat="server" CssClass="CmsButLeft dark"><strong>Edit this template</strong></asp:HyperLink></p>
<iframe id="viewport" runat="server" class="viewport" style="width:100%;height:600px;border:0"></iframe>
