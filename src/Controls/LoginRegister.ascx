<%@ Control Language="C#" Inherits="Controls_LoginRegister" %>
<asp:Panel ID="PanelLogin" runat="server" DefaultButton="ButtonLogin" CssClass="form">
    <h4>Log in</h4>
    <label>Email <asp:TextBox ID="TextEmail" runat="server" /></label>
    <label>Password <asp:TextBox ID="TextPassword" runat="server" TextMode="Password" /></label>
    <asp:Button ID="ButtonLogin" runat="server" Text="Log in" OnClick="ButtonLogin_Click" />
</asp:Panel>
<asp:Panel ID="PanelRegister" runat="server" DefaultButton="ButtonRegister" CssClass="form">
    <h4>New here? Register</h4>
    <label>First name <asp:TextBox ID="TextFirstName" runat="server" /></label>
    <label>Last name <asp:TextBox ID="TextLastName" runat="server" /></label>
    <label>Email <asp:TextBox ID="TextNewEmail" runat="server" /></label>
    <label>Phone <asp:TextBox ID="TextPhone" runat="server" /></label>
    <label>Password <asp:TextBox ID="TextNewPassword" runat="server" TextMode="Password" /></label>
    <asp:Button ID="ButtonRegister" runat="server" Text="Register" OnClick="ButtonRegister_Click" />
</asp:Panel>
<asp:Label ID="LabelMessage" runat="server" CssClass="error" />
