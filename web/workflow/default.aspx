<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="workflow_default" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <h1>Workflow</h1>
</asp:Content>
