<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="ManageArtworksFileProperties" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <div id="printmodaldiv" runat="server">
        <div id="myimage" runat="server"></div>
    </div>
</asp:Content>
