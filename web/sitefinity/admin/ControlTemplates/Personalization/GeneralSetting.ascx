<%@ Control Language="C#" %>
<p id="LanguageContainer" runat="server">Preferred language <asp:DropDownList ID="LanguageDropDownList" runat="server" /></p>
<p>Start screen <asp:DropDownList ID="ScreenDropDownList" runat="server" /></p>
<p><asp:CheckBox ID="FaqCheckBox" runat="server" Text="Show the FAQ boxes" /></p>
<asp:Button ID="SaveGeneralButton" runat="server" Text="Save" />
