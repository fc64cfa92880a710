<%@ Page Language="C#" MasterPageFile="~/masterpages/homepage.master" Inherits="ApplicationHomePage" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Applications</h1>
</asp:Content>
