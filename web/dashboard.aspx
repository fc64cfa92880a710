<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="dashboard" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Dashboard</h1>
</asp:Content>
