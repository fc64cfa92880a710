<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="valrilio.admin.ApplicationModule" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Modules</h1>
</asp:Content>
