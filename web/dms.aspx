<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="dms" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Documents</h1>
</asp:Content>
