<%@ Page Language="C#" MasterPageFile="~/masterpages/global.master" Inherits="Resetpassword" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <div id="Div1" runat="server">
        <div id="Div9" runat="server"><asp:Label ID="headerlabel" runat="server" Text="RESET PASSWORD" /></div>
        <form id="login" runat="server">
            <div id="id_layouttemplate" runat="server">
                <div id="Div15" runat="server"><asp:Label ID="lbltitlemsg" runat="server" /></div>
                <div id="Div4" runat="server">
                    <asp:Label ID="oldpwdlabel" runat="server" Text="Old password" AssociatedControlID="oldpwd" />
                    <asp:TextBox ID="oldpwd" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="oldPasswordRequired" runat="server" ControlToValidate="oldpwd" ErrorMessage="Old password is required" EnableClientScript="false" Display="Dynamic" />
                </div>
                <div id="Div10" runat="server">
                    <asp:Label runat="server" Text="New password" AssociatedControlID="newpwd" />
                    <asp:TextBox ID="newpwd" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="UserNameRequired" runat="server" ControlToValidate="newpwd" ErrorMessage="New password is required" EnableClientScript="false" Display="Dynamic" />
                </div>
                <div id="Div11" runat="server">
                    <asp:Label runat="server" Text="Confirm password" AssociatedControlID="confirmpwd" />
                    <asp:TextBox ID="confirmpwd" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="PasswordRequired" runat="server" ControlToValidate="confirmpwd" ErrorMessage="Confirm the password" EnableClientScript="false" Display="Dynamic" />
                </div>
                <div id="Div12" runat="server"><asp:Label ID="ErrMessage" runat="server" /></div>
                <div id="Div13" runat="server"><asp:Button ID="btnResetPassword" runat="server" Text="Reset Password" /></div>
            </div>
            <div id="Div17" runat="server"><asp:Label ID="lblMessage" runat="server" /></div>
        </form>
    </div>
</asp:Content>
