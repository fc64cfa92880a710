<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="Contenttype" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Content types</h1>
</asp:Content>
