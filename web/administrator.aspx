<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="administrator" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Administration</h1>
</asp:Content>
