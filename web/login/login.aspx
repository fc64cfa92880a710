<%@ Page Language="C#" MasterPageFile="~/masterpages/global.master" Inherits="Login" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <form id="loginform" runat="server">
        <asp:Login ID="Login1" runat="server" OnAuthenticate="Login1_Authenticate" DisplayRememberMe="false" TitleText="Sign in" UserNameLabelText="User id" PasswordLabelText="Password" LoginButtonText="Sign in" />
        <p><asp:Label ID="lblMessage" runat="server" /></p>
    </form>
    <form id="forgotform" onsubmit="return forgotpassword();">
        <p>Forgot password? Your e-mail id:</p>
        <input type="text" id="forgotmail" />
        <input type="submit" value="Send reset link" />
        <p id="forgotmessage"></p>
    </form>
    <script>
        function forgotpassword() {
            var companyid = new URLSearchParams(location.search).get("companyid") || "0001";
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "../api/ForgetPassword/Forgetpassword/Forgetpassword");
            xhr.setRequestHeader("Content-Type", "application/json");
            xhr.onload = function () { document.getElementById("forgotmessage").textContent = JSON.parse(xhr.responseText).errormessage; };
            xhr.send(JSON.stringify({ companyid: companyid, data: document.getElementById("forgotmail").value }));
            return false;
        }
    </script>
</asp:Content>
