<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="Home" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Home</h1>
</asp:Content>
