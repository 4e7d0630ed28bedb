<%@ Control Language="C#" %>
<p><asp:RadioButton ID="OverlayRadioButton" runat="server" GroupName="mode" Text="Overlay" />
	<asp:RadioButton ID="ClassicRadioButton" runat="server" GroupName="mode" Text="Classic" /></p>
<asp:Button ID="SavePageEditorButton" runat="server" Text="Save" />
