<%@ Page Language="C#" MasterPageFile="~/masterpages/signup.master" %>
<asp:Content ContentPlaceHolderID="signup_PageContent" runat="server">
    <form id="tenantform" onsubmit="return createtenant();">
        <h2>Create your tenant</h2>
        <p>Company name<br /><input type="text" id="companyName" /></p>
        <p>Tenant name<br /><input type="text" id="tenantName" /></p>
        <p>Your name<br /><input type="text" id="userName" /></p>
        <p>Login id<br /><input type="text" id="loginId" /></p>
        <p>E-mail id<br /><input type="text" id="emailId" /></p>
        <p>Contact number<br /><input type="text" id="contactNumber" /></p>
        <p><label><input type="checkbox" id="pharmaFlag" /> Pharma</label> <label><input type="checkbox" id="cfFlag" /> 21 CFR Part 11</label></p>
        <input type="submit" value="Create tenant" />
        <p id="tenantmessage"></p>
    </form>
    <script>
        function createtenant() {
            var query = new URLSearchParams(location.search);
            var data = {};
            ["companyName", "tenantName", "userName", "loginId", "emailId", "contactNumber"].forEach(function (id) { data[id] = document.getElementById(id).value; });
            data.pharmaFlag = document.getElementById("pharmaFlag").checked ? 1 : 0;
            data.cfFlag = document.getElementById("cfFlag").checked ? 1 : 0;
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "../../../../api/home_page/HomePage/CreateTenant");
            xhr.setRequestHeader("Content-Type", "application/json");
            xhr.onload = function () { document.getElementById("tenantmessage").textContent = JSON.parse(xhr.responseText).errormessage; };
            xhr.send(JSON.stringify({ companyid: query.get("companyid") || "0001", sessionid: query.get("kid"), data: data }));
            return false;
        }
    </script>
</asp:Content>
