<%@ Page Language="C#" MasterPageFile="~/masterpages/global.master" Inherits="ManageArtworksSignup" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <form id="signupform" runat="server">
        <asp:Login ID="Login1" runat="server" OnAuthenticate="Login1_Authenticate" DisplayRememberMe="false" TitleText="Sign up" UserNameLabelText="User id" PasswordLabelText="Password" LoginButtonText="Sign in" />
        <p><asp:Label ID="lblMessage" runat="server" /></p>
    </form>
</asp:Content>
